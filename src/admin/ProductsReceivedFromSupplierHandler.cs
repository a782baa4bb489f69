/*
 * Builds a JSON report of products received on purchase orders in a date range, optionally limited
 * to one brand or distributor given by "idBrand". Each order line is grouped by the product's
 * group key, or by product id when there is none. Each group accumulates received quantity and a
 * cost total valued at the product's current cost. The class is both the routed handler and the
 * row type that gets serialized. The handler instance is reused and returned by GetHttpHandler,
 * and each request builds fresh row instances in a local dictionary.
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

    public class ProductsReceivedFromSupplierHandler : IHttpHandler, IRouteHandler, IAjaxHandler
    {
        public const string Url = "Api/ProductsReceivedFromSupplier";

        public string HandlerPath => Url;

        /// <summary>
        /// These fields are filled only on the row instances created in ProcessRequest. They are
        /// written out as the report columns.
        /// </summary>
        public string Code;
        public string Title;
        public string Brand;
        public decimal QtyReceived;
        public decimal Total;

        /// <summary>
        /// Average unit cost of the group. For example, a Total of 50 over a QtyReceived of 10
        /// gives 5.
        /// </summary>
        public decimal Cost => Util.SafeDivision(Total, QtyReceived);

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/json";

            Dictionary<string, ProductsReceivedFromSupplierHandler> dic =
                new Dictionary<string, ProductsReceivedFromSupplierHandler>();

            DateTime From;
            DateTime To;

            AdminReportUtil.GetDateFromTo(context, out From, out To, AdminReportDefaultTimeFrame.Today);
            int idBrand = Util.StrToInt(context.Request.QueryString["idBrand"], 0);

            var trans = Pos.Shared.Transaction.FindByDate(From, To, TransactionType.PurchaseOrder);
            foreach (var one in trans)
            {
                one.LoadLines();
                foreach (var line in one.Lines)
                {
                    Product product = line.Product;

                    string groupCode = null;
                    decimal cost = 0;
                    if (product != null)
                    {
                        groupCode = product.GroupByKey;
                        // Lines are valued at the product's current CostTotal, not at a cost
                        // stored on the line. A line with no product counts at 0.
                        cost = product.CostTotal;
                    }

                    if (idBrand != 0)
                    {
                        // With a brand filter, lines without a product or without a
                        // brand/distributor set are skipped, because a null result is not true.
                        if (product?.IdDistributorsAndBrand?.Contains(idBrand) != true)
                        {
                            continue; // no match
                        }
                    }

                    if (string.IsNullOrWhiteSpace(groupCode))
                    {
                        // A line without a group key gets a key built from its product id, so such
                        // lines group per product.
                        groupCode = line.IdProduct.ToString() + "-";
                    }

                    ProductsReceivedFromSupplierHandler rec;
                    if (!dic.TryGetValue(groupCode, out rec))
                    {
                        rec = new ProductsReceivedFromSupplierHandler();
                        rec.Title = line.Desc;
                        if (product != null)
                        {
                            rec.Title = product.GetTitleNoExtra();
                            rec.Brand = product.CategoryBrandStr;
                        }
                        rec.Code = line.ProductCode;

                        dic[groupCode] = rec;
                    }

                    // Line quantities are negated, so a purchase-order line with Qty -4 adds 4
                    // received units.
                    rec.QtyReceived += -line.Qty;
                    if (rec.QtyReceived <= 0)
                    {
                        // When the running quantity falls to zero or below, the group is dropped
                        // along with its total. A later line with the same key starts a fresh row
                        // from zero.
                        dic.Remove(groupCode);
                    }
                    else
                    {
                        // Adds received units times current cost. For example, 4 units at 2.50 add
                        // 10.
                        rec.Total += -line.Qty * cost;
                    }
                }
            }

            var jsonSerializer = new JsonSerializer();
            jsonSerializer.NullValueHandling = NullValueHandling.Ignore;
            // The rows are written as a JSON array, with null fields left out.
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
