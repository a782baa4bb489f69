/*
 * JSON endpoint summing figures per supplier and brand category. For each row it gives inventory
 * value, sold quantity, cost and price, restock quantity from transfers in, and current inventory
 * quantity. The handler class doubles as the row type: one instance per category is stored in a
 * dictionary keyed by category id. Each brand figure goes to the brand's row and, through
 * AddToCategoryAndBrand, to each of the brand's distributor rows, so suppliers total their brands.
 * Report figures come from Report.ComputeReport for the date range, narrowed to one store.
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
using WebSite;

namespace WebSite.Admin
{
    public class SalesByBrandSummaryHandler : IHttpHandler, IRouteHandler, IAjaxHandler
    {
        public const string Url = "Api/SalesByBrandSummary";
        public string HandlerPath
        {
            get
            {
                return Url;
            }
        }

        public void ProcessRequest(System.Web.HttpContext context)
        {
            context.Response.ContentType = "text/json";
            try
            {
                DateTime from, to;
                AdminReportUtil.GetDateFromTo(context, out from, out to);

                // Keyed by category id; Dictionary.Add throws on a repeated id, which is logged in
                // the catch block and rethrown.
                var dict = new Dictionary<int, SalesByBrandSummaryHandler>();

                int idStore = Pos.Shared.Util.StrToInt(context.Request.QueryString["store"], 0);

                // The report is computed with to minus one day, while the transfer lookup below
                // passes to unchanged.
                var report = WebSite.Report.ComputeReport(from, to.AddDays(-1));
                // A denied store becomes -1, which is then used for the report slice, the transfer
                // filter and the inventory totals.
                if (!WebSite.SessionVariable.HasAccess(idStore))
                    idStore = -1;

                var r = report.GetReportForStore(idStore);

                // Supplier rows are created first, so they already exist when brand figures are
                // pushed to them; a supplier that no brand lists keeps zeros.
                foreach (var cat in Db.Categories.FindByType(CategoryType.Suppliers))
                {
                    var summary = new SalesByBrandSummaryHandler();
                    summary.Id = cat.Id;
                    summary.Name = cat.GetTitleWithSupplierTag();
                    dict.Add(cat.Id, summary);
                }

                foreach (var cat in Db.Categories.FindByType(CategoryType.Brand))
                {
                    var summary = new SalesByBrandSummaryHandler();
                    summary.Id = cat.Id;
                    summary.Name = cat.GetTitleWithSupplierTag();
                    dict.Add(cat.Id, summary);

                    // Four separate calls each add one report figure for this brand to the brand
                    // row and its distributors' rows.
                    AddToCategoryAndBrand(dict, cat, (handler) =>
                    {
                        handler.InventoryValue += r.GetInventory(cat.Id);
                    });
                        
                    AddToCategoryAndBrand(dict, cat, (handler) =>
                    {
                        handler.SoldQty += r.GetQtyByCategory(cat.Id);
                    });
                    AddToCategoryAndBrand(dict, cat, (handler) =>
                    {
                        handler.SoldCost += r.GetCostByCategory(cat.Id);
                    });
                    AddToCategoryAndBrand(dict, cat, (handler) =>
                    {
                        handler.SoldPrice += r.GetSalesByCategory(cat.Id);
                    });
                }

                // For idStore 0 a null store list is passed, meaning all stores; otherwise only
                // that store's transfers are read, and each line counts toward its product's
                // brand.
                foreach (var tr in Pos.Shared.Transaction.FindByDate(from, to, TransactionType.TransfertIn, (idStore == 0 ? null : new[] { idStore })))
                {
                    tr.LoadLines();
                    foreach (var line in tr.Lines)
                    {
                        var product = line.Product;
                        var cat = product?.CategoryBrand;
                        if (cat != null)
                        {
                            AddToCategoryAndBrand(dict, cat, (handler) =>
                            {
                                handler.RestockQty += line.Qty;
                            });
                        }
                    }
                }

                // Calcule l'inventaire courant;
                foreach (var product in Product.FindAll(false))
                {
                    var cat = product.CategoryBrand;
                    if (cat != null)
                    {
                        AddToCategoryAndBrand(dict, cat, (handler) =>
                        {
                            handler.InventoryQty += product.GetInventoryTotal(idStore);
                        });
                    }
                }

                var jw = new JsonSerializer();
                jw.NullValueHandling = NullValueHandling.Ignore;
                jw.Serialize(context.Response.Output, dict.Values);
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("SalesByBrandSummaryHandler", ex);
                throw;
            }
        }

        /// <summary>
        /// Applies func to the category's own row, then to each distributor id that has a row. A
        /// category without a row is ignored, distributors included. Example: brand 12 with
        /// distributors 3 and 7, where only 3 has a row, updates rows 12 and 3.
        /// </summary>
        private void AddToCategoryAndBrand(Dictionary<int, SalesByBrandSummaryHandler> brandsSummaries, Category cat, Action<SalesByBrandSummaryHandler> func)
        {
            if (brandsSummaries.TryGetValue(cat.Id, out var handler))
            {
                func(handler);
                
                if (cat.IdDistributors != null)
                {
                    foreach (var c in cat.IdDistributors)
                    {
                        if (brandsSummaries.TryGetValue(c, out var handler2))
                            func(handler2);
                    }
                }
            }
        }

        public bool IsReusable
        {
            get
            {
                // False, since each instance carries its own totals; GetHttpHandler returns this
                // same instance.
                return false;
            }
        }

        /// <summary>
        /// Category source used to list suppliers and brands, read from GlobalDb.DefaultNotNull by
        /// every instance, rows included.
        /// </summary>
        private Oblelor.IDatabase Db = GlobalDb.DefaultNotNull;

        /// <summary>
        /// Row fields written to the JSON output for each category.
        /// </summary>
        public int Id;
        public string Name;
        public decimal InventoryQty;
        public decimal InventoryValue;
        public decimal SoldQty;
        public decimal SoldCost;
        public decimal SoldPrice;
        public decimal RestockQty;

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return this;
        }
    }
}
