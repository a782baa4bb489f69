/*
 * JSON endpoint summing figures for every category that GetChildren(true) returns under the root.
 * For each row it gives inventory value, sold quantity, cost and price from the computed report,
 * restock quantity from transfers in, and current inventory quantity. As in the brand summary, the
 * handler class is also the row type, one instance per category in a dictionary keyed by id. Each
 * product adds to every category id in its IdCategoriesComplete list. The base class serializes
 * the returned rows.
 */
using Oblelor;
using Oblelor.Api;
using Oblelor.Sync.WooCommerce;
using Newtonsoft.Json;
using Pos.Admin;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Routing;
using Oblelor.Admin.Api.Reports;

namespace WebSite.Admin
{
    public class SalesByCategorySummaryHandler : ApiBaseJson
    {
        public const string Url = "Api/SalesByCategorySummary";
        public override string HandlerPath
        {
            get
            {
                return Url;
            }
        }

        /// <summary>
        /// False keeps default values, so rows with zero totals still output every field.
        /// </summary>
        protected override bool JsonIgnoreDefaultValue { get => false; }

        public SalesByCategorySummaryHandler() : base(true)
        {
        }

        public override object _ProcessRequest(HttpContext context)
        {
            DateTime from, to;
            AdminReportUtil.GetDateFromTo(context, out from, out to);

            var dict = new Dictionary<int, SalesByCategorySummaryHandler>();

            int idStore = Pos.Shared.Util.StrToInt(context.Request.QueryString["store"], 0);

            var report = WebSite.Report.ComputeReport(from, to.AddDays(-1));
            // A denied store becomes -1, used for the report slice, the transfer filter and the
            // inventory totals.
            if (!WebSite.SessionVariable.HasAccess(idStore))
                idStore = -1;

            var r = report.GetReportForStore(idStore);

            // AddToCategory always finds the row just added, so the four calls add this category's
            // report figures to its own row only.
            foreach (var cat in Db.Categories.GetRoot().GetChildren(true))
            {
                var summary = new SalesByCategorySummaryHandler();
                summary.Id = cat.Id;
                summary.Name = cat.GetTitleWithSupplierTag();
                dict.Add(cat.Id, summary);

                AddToCategory(dict, cat.Id, (handler) =>
                {
                    handler.InventoryValue += r.GetInventory(cat.Id);
                });

                AddToCategory(dict, cat.Id, (handler) =>
                {
                    handler.SoldQty += r.GetQtyByCategory(cat.Id);
                });
                AddToCategory(dict, cat.Id, (handler) =>
                {
                    handler.SoldCost += r.GetCostByCategory(cat.Id);
                });
                AddToCategory(dict, cat.Id, (handler) =>
                {
                    handler.SoldPrice += r.GetSalesByCategory(cat.Id);
                });
            }

            foreach (var tr in Pos.Shared.Transaction.FindByDate(from, to, TransactionType.TransfertIn, (idStore == 0 ? null : new[] { idStore })))
            {
                // Only transfers with IdStoreTransferTo equal to 0 count as restock here.
                if (tr.IdStoreTransferTo == 0)
                {
                    tr.LoadLines();
                    foreach (var line in tr.Lines)
                    {
                        var product = line.Product;
                        // A line whose product is missing, or has no category list, adds nothing.
                        var idCats = product?.IdCategoriesComplete;
                        if (idCats != null)
                        {
                            foreach (var idCategory in idCats)
                            {
                                AddToCategory(dict, idCategory, (handler) =>
                                {
                                    handler.RestockQty += line.Qty;
                                });
                            }
                        }
                    }
                }
            }

            // Calcule l'inventaire courant;
            foreach (var product in Product.FindAll(false))
            {
                var idCats = product?.IdCategoriesComplete;
                if (idCats != null)
                {
                    foreach (var idCategory in idCats)
                    {
                        AddToCategory(dict, idCategory, (handler) =>
                        {
                            // Inventory is counted once per listed category, so a product in three
                            // categories adds its stock to three rows.
                            handler.InventoryQty += product.GetInventoryTotal(idStore);
                        });
                    }
                }
            }

            return dict.Values;
        }

        /// <summary>
        /// Unlike the brand version, nothing is passed on to other rows: only the row for
        /// idCategory is updated, and ids without a row are ignored.
        /// </summary>
        private void AddToCategory(Dictionary<int, SalesByCategorySummaryHandler> brandsSummaries, int idCategory, Action<SalesByCategorySummaryHandler> func)
        {
            if (brandsSummaries.TryGetValue(idCategory, out var handler))
            {
                func(handler);
            }
        }

        public int Id;
        public string Name;
        public decimal InventoryQty;
        public decimal InventoryValue;
        public decimal SoldQty;
        public decimal SoldCost;
        public decimal SoldPrice;
        public decimal RestockQty;
    }
}
