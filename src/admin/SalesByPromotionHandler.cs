/*
 * Turns the sales of a date range into one CSV row per promotional code and writes it to the
 * response as a download. The range comes from AdminReportUtil.GetDateFromTo with the
 * LastWeekAndCurrent time frame, and the stores come from the comma-separated idStore list. Each
 * line carrying a code is added into the Row of that code, and the rows are then filtered by
 * promohash and written out with rates computed from their totals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using Oblelor.Admin.Api.Reports;
using Oblelor.Api;
using Pos.Shared;

namespace WebSite.Admin
{
    /// <summary>
    /// The download of admin/SalesByPromotions.aspx: its rows (per promotional code) as a CSV
    /// file, for the same query (from/to, idStore); with promohash, only the code of that hash.
    /// </summary>
    public class SalesByPromotionHandler : ApiBase
    {
        public const string Url = "Api/SalesByPromotion";

        public SalesByPromotionHandler() : base(true)
        {
        }

        public override string HandlerPath => Url;

        private class Row
        {
            public string PromotionName;
            public int NbSales;
            public decimal NbItems, DirectSales, RebateGiven, Cost, IndirectSales;
        }

        protected override void _PreProcessRequest(HttpContext context)
        {
            AdminReportUtil.GetDateFromTo(context, out var from, out var to, AdminReportDefaultTimeFrame.LastWeekAndCurrent, true);
            var rows = new Dictionary<string, Row>();
            foreach (var t in Transaction.FindByDate(from, to, TransactionType.Sales, Util.ParseHash(context.Request.QueryString["idStore"], ",")))
            {
                t.LoadLines();
                // Holds the codes already counted in this transaction. A code used on three lines
                // adds its quantities and amounts three times, but adds one sale and the
                // transaction's SubTotalItem only once.
                var counted = new HashSet<string>();
                foreach (var l in t.Lines.Where(l => !string.IsNullOrWhiteSpace(l.PromotionalCodeUsed)))
                {
                    if (!rows.TryGetValue(l.PromotionalCodeUsed, out var row))
                    {
                        row = rows[l.PromotionalCodeUsed] = new Row { PromotionName = l.PromotionalCodeUsed };
                    }
                    row.NbItems += l.Qty;
                    row.DirectSales += l.SubTotal;
                    row.RebateGiven += l.Discount;
                    // A product that Product.Cache does not find adds no cost.
                    row.Cost += l.Qty * (Product.Cache(l.IdProduct)?.CostTotal ?? 0);
                    if (counted.Add(l.PromotionalCodeUsed))
                    {
                        row.NbSales++;
                        row.IndirectSales += t.SubTotalItem;
                    }
                }
            }
            var hash = context.Request.QueryString["promohash"];
            var csv = new StringBuilder("Promotion;Ventes;Articles;Ventes directes;Rabais;% rabais;Coût;Profit;Ventes indirectes\r\n");
            // Without promohash every code is written. With it, only a code whose string
            // GetHashCode, written as a decimal number, equals that value is written.
            foreach (var row in rows.Values.Where(r => hash == null || r.PromotionName.GetHashCode().ToString() == hash))
            {
                // The rebate rate is the discount over the price before discount: DirectSales 90
                // and RebateGiven 10 give 10 / 100 = 0.1.
                var rebate = row.RebateGiven == 0 && row.DirectSales == 0 ? 0 : row.RebateGiven / (row.DirectSales + row.RebateGiven);
                // Profit is the margin on direct sales: a cost of 60 gives (90 - 60) / 90 =
                // 0.3333333333. A code with no direct sales gets -1.
                var profit = row.DirectSales == 0 ? -1 : (row.DirectSales - row.Cost) / row.DirectSales;
                // The code is quoted with its own quotes doubled, so a ; inside it stays in one
                // field. Decimals use the invariant culture with at most ten decimals, so the
                // decimal separator is a dot whatever the server's culture.
                csv.AppendLine(string.Join(";", new object[] { "\"" + row.PromotionName.Replace("\"", "\"\"") + "\"", row.NbSales, row.NbItems, row.DirectSales, row.RebateGiven, rebate, row.Cost, profit, row.IndirectSales }
                    .Select(v => v is decimal d ? d.ToString("0.##########", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture))));
            }
            context.Response.ContentType = "text/csv";
            context.Response.AddHeader("Content-Disposition", "attachment; filename=\"promotions.csv\"");
            context.Response.Write(csv.ToString());
        }
    }
}
