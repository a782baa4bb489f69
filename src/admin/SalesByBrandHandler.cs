/*
 * JSON endpoint that builds a per-product report for one brand over a date range. For each row it
 * reports current inventory and its value, quantity and amount sold, taxes, cost, and quantity
 * received by transfer. Rows are keyed by a product's GroupByKeyOrId, so products sharing a key
 * merge into one row. It first walks all products of the brand to collect inventory and product
 * ids. It then runs one grouped SQL query over the order lines of those ids and adds delivery and
 * transfer-in totals into the same rows. With no brand, or no matching product, an empty array is
 * written.
 */
using Oblelor;
using Oblelor.Api;
using Oblelor.Sync.WooCommerce;
using Newtonsoft.Json;
using Pos.Admin;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Routing;
using Oblelor.Admin.Api.Reports;

namespace WebSite.Admin
{
    public class SalesByBrandHandler : IHttpHandler, IRouteHandler, IAjaxHandler
    {
        /// <summary>
        /// Route path the handler is registered under; HandlerPath returns it.
        /// </summary>
        public const string Url = "Api/SalesByBrand";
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

            var sbb = new Dictionary<string, SalesByBrand>();

            DateTime from, to;
            AdminReportUtil.GetDateFromTo(context, out from, out to);

            int idBrand = Pos.Shared.Util.StrToInt(context.Request.QueryString["idBrand"], 0);
            int idStore = Pos.Shared.Util.StrToInt(context.Request.QueryString["store"], 0);
            // A store the session cannot access becomes -1, not 0, so the SQL store filter below
            // is still applied, with idStore = -1, rather than widening to all stores.
            if (!WebSite.SessionVariable.HasAccess(idStore))
                idStore = -1;

            HashSet<int> productIds = new HashSet<int>();

            if (idBrand != 0)
            {
                // On calcule d'abord le stock de tous les produits de cette marque
                var invQtyAtStores = new Dictionary<string, decimal>();
                foreach (var p in Product.FindAll(false))
                {
                    // Null products and products with no brand list are skipped.
                    if (p?.IdDistributorsAndBrand != null && p.IdDistributorsAndBrand.Contains(idBrand))
                    {
                        decimal invQty = p.GetInventoryTotal(idStore);
                        // Only products with positive stock create a row here, but every brand
                        // product id is still added below, so sales of products now out of stock
                        // appear too.
                        if (invQty > 0)
                        {
                            var key = p.GroupByKeyOrId;
                            if (!sbb.TryGetValue(key, out var e))
                            {
                                e = new SalesByBrand();
                                e.Title = p.GetTitleNoExtra();
                                // The unit text is appended when the unit is known, so rows for
                                // bulk items show their unit.
                                if (p.Unit != Oblelor.BulkUnit.Unknown)
                                {
                                    // On ajoute l'unité au titre de produit 
                                    e.Title += " " + p.Unit.ToText();
                                }

                                e.Brand = p.CategoryBrandStr;
                                e.Code = p.Code;
                                sbb[key] = e;
                            }
                            decimal inventoryQty = invQty;
                            // For products with a volume, stock is converted to display volume: 3
                            // units with VolumeNormalizedDisplay 0.5 add 1.5. InventoryValue still
                            // uses the unit count, 3 × CostTotal.
                            if (p.Volume > decimal.Zero)
                            {
                                inventoryQty = invQty * p.VolumeNormalizedDisplay;
                            }
                            e.Inventory += inventoryQty;
                            e.InventoryValue += invQty * p.CostTotal;
                        }
                        productIds.Add(p.Id);
                    }
                }

                if (productIds.Count > 0)
                {
                    var conds = new List<string>();

                    // An idStore of 0 means all stores, so no store condition is added.
                    if (idStore != 0)
                        conds.Add(string.Format("and idStore = {0}", idStore));

                    // The ids are joined into the SQL text; productIds is not empty here, so the
                    // in list always holds at least one id.
                    conds.Add("and idProduct in (" + string.Join(",", productIds) + ")");

                    using (var conn = Sql.GetConnection())
                    {
                        // Delivery and transfer-in lines are summed per product and type in one
                        // pass, for orders created after from and up to and including to.
                        // qty_where_cost_null sums the quantities of lines with no stored cost, so
                        // they can be costed below.
                        using (var cmd = new SqlCommand(string.Format(@"select idproduct, [order].type, sum(qty) as qty, sum(subtotal) as subtotal, 
sum(orderline.tax1) as tax1, sum(orderline.tax2) as tax2, sum(orderline.cost) as cost, 
sum(CASE WHEN orderline.cost IS NULL THEN qty ELSE 0 END) as qty_where_cost_null
from orderline (nolock)
inner join [order] (nolock) on [order].id = orderline.idorder
where [order].datecreated > @pFrom and [order].datecreated <= @pTo and ([order].type = {0} or [order].type = {1})
{2}
group by idproduct, [order].Type", (int)TransactionType.Delivery, (int)TransactionType.TransfertIn, string.Join(" ", conds)), conn))
                        {
                            cmd.Parameters.Add("@pFrom", SqlDbType.DateTime).Value = from;
                            cmd.Parameters.Add("@pTo", SqlDbType.DateTime).Value = to;
                            using (var r = cmd.ExecuteReader())
                            {
                                while (r.Read())
                                {
                                    var idProduct = Sql.DbNullToInt(r["idProduct"]);
                                    // A product missing from the cache still gets its own row
                                    // keyed by its id, titled with that key, with zero cost.
                                    var p = Product.Cache(idProduct);
                                    string key;
                                    decimal productCost = 0;
                                    if (p != null)
                                    {
                                        key = p.GroupByKeyOrId;
                                        productCost = p.CostTotal;
                                    }
                                    else
                                    {
                                        //Doit pas enlever de ligne ici, peut être que le produit a été effacé.
                                        key = idProduct.ToString();
                                    }

                                    if (!sbb.TryGetValue(key, out var e))
                                    {
                                        e = new SalesByBrand();
                                        e.Title = p?.Title ?? key;
                                        if (p != null)
                                        {
                                            e.Title = p.GetTitleNoExtra();
                                            e.Brand = p.CategoryBrandStr;

                                            // Rows first created by a sale, such as brand products
                                            // with no positive stock, get their inventory from
                                            // GetInventoryTotal for the store.
                                            if (!invQtyAtStores.TryGetValue(key, out e.Inventory))
                                                e.Inventory = p.GetInventoryTotal(idStore);
                                        }
                                        e.Code = p?.Code;
                                        sbb[key] = e;
                                    }

                                    var ttype = (TransactionType)Sql.DbNullToInt(r["type"]);
                                    decimal qty = Sql.DbNullToDecimal(r["qty"]);
                                    decimal orgQty = qty;
                                    // Same volume conversion as for inventory, applied to sold and
                                    // received quantities only when the product is known.
                                    if (p != null && p.Volume > decimal.Zero)
                                    {
                                        orgQty = qty * p.VolumeNormalizedDisplay;
                                    }
                                    if (ttype == TransactionType.Delivery)
                                    {
                                        e.QtySold += orgQty;
                                        e.AmtSold += Sql.DbNullToDecimal(r["subtotal"]);
                                        e.Tax1 += Sql.DbNullToDecimal(r["tax1"]);
                                        e.Tax2 += Sql.DbNullToDecimal(r["tax2"]);
                                        e.Cost += Sql.DbNullToDecimal(r["cost"]);

                                        // Lines without a stored cost are priced at the current
                                        // CostTotal: 4 such units at 2.50 add 10 to Cost. For an
                                        // unknown product, productCost is 0 and nothing is added.
                                        decimal qty_cost_null = Sql.DbNullToDecimal(r["qty_where_cost_null"]);
                                        e.Cost += qty_cost_null * productCost;
                                    }
                                    else if (ttype == TransactionType.TransfertIn)
                                    {
                                        e.QtyReceived += orgQty;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Nulls are omitted from the JSON, so rows of unknown products have no Code or Brand
            // property.
            var jw = new JsonSerializer();
            jw.NullValueHandling = NullValueHandling.Ignore;
            jw.Serialize(context.Response.Output, sbb.Values);
        }

        public bool IsReusable
        {
            get
            {
                // ProcessRequest keeps all its data in locals, so one instance can serve many
                // requests; GetHttpHandler also returns this same instance.
                return true;
            }
        }

        /// <summary>
        /// One output row; every amount starts at zero and is only ever added to.
        /// </summary>
        public class SalesByBrand
        {
            public string Code;
            public string Title;
            public string Brand;
            public decimal InventoryValue;
            public decimal Inventory;
            public decimal QtySold;
            public decimal Tax1;
            public decimal Tax2;
            public decimal AmtSold;
            public decimal QtyReceived;
            public decimal Cost;
        }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return this;
        }
    }
}
