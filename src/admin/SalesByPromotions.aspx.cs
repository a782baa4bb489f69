/*
 * Builds per-promotion-code sales figures for a date range and optional stores, and passes them to
 * the page script as _promotions. Each transaction line with a promotion code adds its quantity,
 * subtotal, discount and cost to that code's totals. Each transaction counts once per code toward
 * the number of sales and the indirect sales.
 */
using Oblelor.Admin.Api.Reports;
using Newtonsoft.Json;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebSite;

namespace WebSite.Admin
{
    public partial class SalesByPromotions : AdminPage
    {
        class PromotionPerformance
        {
            public string PromotionName;

            /// <summary>
            /// Quantity, subtotal, discount and cost summed over the lines that used the code.
            /// </summary>
            public decimal NbItems;
            public decimal DirectSales;
            public decimal RebateGiven;
            public decimal Cost;

            /// <summary>
            /// Transactions using the code, and their full item subtotals, counted once per
            /// transaction.
            /// </summary>
            public int NbSales;
            public decimal IndirectSales;


            public string Url;


            /// <summary>
            /// The share of the pre-discount amount given away as rebate; for example, a rebate of
            /// 20 on sales of 80 gives 20 / 100 = 0.2.
            /// </summary>
            [JsonProperty]
            public decimal RebatePercentage
            {
                get
                {
                    if (RebateGiven == 0 && DirectSales == 0)
                        return 0;
                    else
                        return RebateGiven / (DirectSales + RebateGiven);
                }
            }

            /// <summary>
            /// The margin on direct sales, such as (100 - 60) / 100 = 0.4; it returns -1 when there
            /// are no direct sales, so it never divides by zero.
            /// </summary>
            [JsonProperty]
            public decimal Profit
            {
                get
                {
                    if (DirectSales == 0)
                        return -1;
                    else
                        return (DirectSales - Cost) / DirectSales;
                }
            }
        }
        List<Transaction> _trans;
        protected void Page_Load(object sender, EventArgs e)
        {
            EnsurePermission(Permission.SALES_BY_PROMOTION);
            DateTime dtStart, dtEnd;
            AdminReportUtil.GetDateFromTo(Context, out dtStart, out dtEnd, AdminReportDefaultTimeFrame.LastWeekAndCurrent, true);
            var hashStore = Util.ParseHash(Request.QueryString["idStore"], ",");
            _trans = Transaction.FindByDate(dtStart, dtEnd, TransactionType.Sales, hashStore);

            // The download link repeats this page's query string, so it covers the same dates and
            // stores.
            lnkDownload.HRef = "/Api/SalesByPromotion/" + Request.Url.Query;



            var d = new Dictionary<string, PromotionPerformance>();
            var added = new HashSet<string>();
            foreach (var t in _trans)
            {
                // Lines must be loaded before t.Lines is read.
                t.LoadLines();

                // Reset for each transaction, so a code used on several lines of one sale adds
                // only one sale and one item subtotal.
                added.Clear();

                foreach (var l in t.Lines)
                {
                    if (!string.IsNullOrWhiteSpace(l.PromotionalCodeUsed))
                    {
                        if (!d.TryGetValue(l.PromotionalCodeUsed, out var r))
                        {
                            r = new PromotionPerformance();
                            r.PromotionName = l.PromotionalCodeUsed;
                            d.Add(r.PromotionName, r);
                        }
                        r.NbItems += l.Qty;

                        r.DirectSales += l.SubTotal;
                        r.RebateGiven += l.Discount;

                        // A product missing from the cache adds no cost.
                        r.Cost += l.Qty * (Product.Cache(l.IdProduct)?.CostTotal ?? 0);

                        if (!added.Contains(l.PromotionalCodeUsed))
                        {
                            r.NbSales++;
                            r.IndirectSales += t.SubTotalItem;
                            added.Add(l.PromotionalCodeUsed);
                        }


                    }

                }
            }

            var lst = new List<PromotionPerformance>();
            foreach (var l in d.Values)
            {
                // Each promotion's link adds the hash code of its name as promohash to the
                // download query.
                l.Url = UtilUrl.AppendQueryString("/Api/SalesByPromotion/" + Request.Url.Query, "promohash", l.PromotionName.GetHashCode().ToString());
                lst.Add(l);
            }



            UtilWeb.RegisterJavascriptVariable(Page, "_promotions", lst);


        }
    }
}
