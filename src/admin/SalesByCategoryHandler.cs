/*
 * Builds a JSON report that merges current inventory with period sales and receipts, one row per
 * product or per model group. The first pass walks every product, applies the category, brand and
 * attribute filters, records matching ids and creates rows for products with positive inventory.
 * The second pass runs one grouped SQL query over sale and entry order lines in the date range,
 * limited to the store and the recorded ids. It adds quantities, amounts and costs to the rows by
 * the same key, creating rows for products that sold but had no row yet. The reused handler keeps
 * all state local to ProcessRequest.
 */
using Oblelor;
using Oblelor.Admin.Api.Reports;
using Oblelor.Api;
using Newtonsoft.Json;
using Pos;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Routing;

namespace WebSite.Admin
{

    public class SalesByCategoryHandler : IHttpHandler, IRouteHandler, IAjaxHandler
    {
        public const string Url = "Api/SalesByCategory";

        public string HandlerPath => Url;

        /// <summary>
        /// One report row. Inventory is in units, or in normalized volume when grouping by model.
        /// InventoryValue uses current cost. Cost is the cost of goods sold in the period.
        /// </summary>
        public class SalesByCategory
        {
            public string Code;
            public string Title;
            public string Brand;
            public decimal InventoryValue;
            public decimal Inventory;
            public decimal QtySold;
            public decimal AmtSold;
            public decimal QtyReceived;
            public decimal Cost;
        }

        /// <summary>
        /// Both passes must use this same key so sales land on the inventory row. The id is used
        /// per product, and GroupByKeyOrId is used when variants should share a row.
        /// </summary>
        private string GetKey(Product product, bool groupByModel)
        {
            if (!groupByModel)
            {
                return product.Id.ToString();
            }

            return product.GroupByKeyOrId;
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/json";

            Dictionary<string, SalesByCategory> dic = new Dictionary<string, SalesByCategory>();

            DateTime From;
            DateTime To;
            AdminReportUtil.GetDateFromTo(context, out From, out To, AdminReportDefaultTimeFrame.Today);

            HashSet<int> idCategories = ucDateRangePicker.GetIdCategory(context.Request);

            int idStore = Util.StrToInt(context.Request.QueryString["store"], 0);

            // A store the user cannot access becomes -1. Since -1 is nonzero, it is passed to
            // GetInventoryTotal and also added to the SQL store filter.
            if (!SessionVariable.HasAccess(idStore))
            {
                idStore = -1;
            }

            int attrib = Util.StrToInt(context.Request.QueryString["attrib"], 0);
            int idBrand = Util.StrToInt(context.Request.QueryString["idBrand"], 0);

            // Optional comma-separated attribute values. They matter only when attrib is set.
            HashSet<ushort> attributeValues = Util.ParseHash<ushort>(context.Request.QueryString["attribValues"], ",");
            // Stays null when no category, attribute or brand filter is given, so the sales query
            // is left unrestricted. Otherwise it collects the ids that pass the filters.
            HashSet<int> idProducts = (idCategories.Count == 0 && attrib == 0 && idBrand == 0) ? null : new HashSet<int>();

            // GetValues(null) returns the query items that have no "=", so a bare "group" in the
            // query string turns on grouping by model.
            bool groupByModel = context.Request.QueryString.GetValues(null)?.Contains("group") == true;
            var products = Pos.Shared.Product.FindAll();
            foreach (Product product in products)
            {
                if (!product.IsMatchingCategoryFilter(idCategories))
                {
                    continue;
                }

                ISet<int> idDistributorsAndBrand = product.IdDistributorsAndBrand;
                if (idBrand != 0 && idDistributorsAndBrand?.Contains(idBrand) != true)
                {
                    continue;
                }

                // With an attribute filter, the product needs values for that attribute. If
                // attribValues is given, at least one of its values must be shared.
                if (attrib != 0)
                {
                    HashSet<ushort> set = product.GetAttribValues(attrib);
                    if (set == null)
                    {
                        continue;
                    }
                    if (attributeValues?.Count > 0 && !set.Intersect(attributeValues).Any())
                    {
                        continue;
                    }
                }

                // The id is recorded before the stock check, so filtered products with no stock
                // still have their sales counted below.
                idProducts?.Add(product.Id);


                decimal inventory = product.GetInventoryTotal(idStore);
                // Products without positive stock get no row here. A sale in the period can still
                // create one in the second pass.
                if (inventory <= 0)
                {
                    continue;
                }

                string key = GetKey(product, groupByModel);
                SalesByCategory rec;
                if (!dic.TryGetValue(key, out rec))
                {
                    rec = new SalesByCategory();
                    rec.Title = groupByModel ? product.GetTitleNoExtra() : product.Title;
                    rec.Brand = product.CategoryBrandStr;
                    rec.Code = product.Code;

                    dic[key] = rec;
                }

                decimal qtyVolume = inventory;
                // When grouping, units are converted to normalized volume. For example, 3 units
                // with a VolumeNormalizedDisplay of 0.75 count as 2.25. InventoryValue still uses
                // raw units times cost.
                if (groupByModel && product.Volume > 0)
                {
                    qtyVolume *= product.VolumeNormalizedDisplay;
                }

                rec.Inventory += Math.Round(qtyVolume, 3);
                rec.InventoryValue += inventory * product.CostTotal;

            }

            // Sales
            List<string> moreWhere = new List<string>();
            // idStore 0 means all stores, so no store condition is added.
            if (idStore != 0)
            {
                moreWhere.Add($"and idStore = {idStore}");
            }

            bool hasProducts = true;
            if (idProducts != null)
            {
                // A filter matched no product at all, so the query is skipped and the result is an
                // empty array.
                if (idProducts.Count == 0)
                {
                    hasProducts = false;
                }
                else
                {
                    moreWhere.Add($"and idProduct in ({string.Join(",", idProducts)})");
                }
            }

            if (hasProducts)
            {
                using (SqlConnection con = Sql.GetConnection(null))
                {
                    // Totals are grouped by product and order type. The first date bound is
                    // exclusive and the second inclusive. qty_where_cost_null adds up the units of
                    // lines with no stored cost, so they can be valued at the product's current
                    // cost.
                    SqlCommand cmd = new SqlCommand($@"select idproduct, [order].type, sum(qty) as qty, sum(subtotal) as subtotal,
sum(orderline.cost) as cost, 
sum(CASE WHEN orderline.cost IS NULL THEN qty ELSE 0 END) as qty_where_cost_null
from orderline (nolock)
inner join [order] (nolock) on [order].id = orderline.idorder
where [order].datecreated > @pFrom and [order].datecreated <= @pTo and ([order].type = {(int)TransactionType.Sales} or [order].type = {(int)TransactionType.Entry})
{string.Join(" ", moreWhere)}
group by idproduct, [order].Type", con);
                    cmd.Parameters.Add("@pFrom", System.Data.SqlDbType.DateTime).Value = From;
                    cmd.Parameters.Add("@pTo", System.Data.SqlDbType.DateTime).Value = To;

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int idProduct = Sql.DbNullToInt(reader["idProduct"]);
                            // A product missing from the cache is keyed by its raw id and valued
                            // at cost 0.
                            Product product = Product.Cache(idProduct);

                            string key;
                            decimal cost = 0;
                            if (product != null)
                            {
                                key = GetKey(product, groupByModel);
                                cost = product.CostTotal;
                            }
                            else
                            {
                                key = idProduct.ToString();
                            }

                            SalesByCategory stats;

                            if (!dic.TryGetValue(key, out stats))
                            {
                                stats = new SalesByCategory();
                                stats.Title = product?.Title ?? key;
                                if (product != null)
                                {
                                    if (groupByModel)
                                    {
                                        stats.Title = product.GetTitleNoExtra();
                                    }
                                    else
                                    {
                                        // New rows get the title with attributes, or the model
                                        // title when grouping. Their Inventory is the raw
                                        // GetInventoryTotal, without volume scaling.
                                        stats.Title = product.GetTitle(DisplayTitleFormat.WithAttribute);
                                    }
                                    stats.Brand = product.CategoryBrandStr;
                                    stats.Inventory = product.GetInventoryTotal(idStore);
                                }
                                stats.Code = product?.Code;
                                dic[key] = stats;
                            }

                            TransactionType type = (TransactionType)Sql.DbNullToInt(reader["type"]);
                            decimal qty = Sql.DbNullToDecimal(reader["qty"]);

                            decimal qtyVolume = qty;
                            // The same volume conversion as the first pass applies to sold and
                            // received quantities when grouping.
                            if (groupByModel && product != null)
                            {
                                if (product.Volume > 0)
                                {
                                    qtyVolume *= product.VolumeNormalizedDisplay;
                                }
                            }

                            if (type == TransactionType.Sales)
                            {
                                stats.QtySold += qtyVolume;
                                stats.AmtSold += Sql.DbNullToDecimal(reader["subtotal"]);
                                stats.Cost += Sql.DbNullToDecimal(reader["cost"]);
                                decimal qtyWithoutCost = Sql.DbNullToDecimal(reader["qty_where_cost_null"]);
                                // Sale cost is the stored line costs plus uncosted units at
                                // current cost. For example, 40 stored plus 2 uncosted units at 5
                                // gives 50.
                                stats.Cost += qtyWithoutCost * cost;
                            }
                            else if (type == TransactionType.Entry)
                            {
                                // Entry-type orders count as received quantity only. They add
                                // nothing to amounts or cost.
                                stats.QtyReceived += qtyVolume;
                            }
                        }
                    }

                }
            }

            var jsonSerializer = new JsonSerializer();
            jsonSerializer.NullValueHandling = NullValueHandling.Ignore;
            // All rows are written as one JSON array, with null fields such as a missing Brand or
            // Code left out.
            jsonSerializer.Serialize(context.Response.Output, dic.Values);
        }

        public bool IsReusable
        {
            get
            {
                return true;
            }
        }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return this;
        }
    }
}
