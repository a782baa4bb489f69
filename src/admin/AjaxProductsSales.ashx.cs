/*
 * Returns a JSON table of sales per product for a date range, shaped as an aaData payload. The
 * products come from a newline-separated setting of product codes, each resolved through
 * Product.Cache. The sales statistics for the range are then filtered to those products and summed
 * into one row per product. In multi-store mode each row carries a quantity and a total for every
 * accessible store before the overall totals. When the setting is blank or names no known product,
 * an empty aaData array is still written.
 */
using Oblelor.Admin.Api.Reports;
using Pos.Client.Data;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;

namespace WebSite.Admin
{
    public class AjaxProductsSales : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                context.Response.ContentType = "text/json";
                var jsonResp = new DataTableJsonResponseObject
                {
                    aaData = new List<object[]>()
                };

                // Reads the range from the request, falling back to a month when none is given.
                AdminReportUtil.GetDateFromTo(context, out var from, out var to, AdminReportDefaultTimeFrame.Month, true);

                var productCode = Pos.Shared.Settings.Current.Get("_ReportProducts", null);
                if(!string.IsNullOrWhiteSpace(productCode))
                {
                    // Keyed by product id, so repeated lines or codes naming the same product
                    // collapse into one row; each value gathers the matching per-store sale
                    // entries.
                    var TargetProduct = new Dictionary<int, SaleStats>();
                    using (var sr = new StringReader(productCode))
                    {
                        string line;
                        while((line = sr.ReadLine()) != null)
                        {
                            if(string.IsNullOrWhiteSpace(line))
                                continue;
                            var prod = Product.Cache(line);
                            if(prod == null)
                                continue;
                            if(TargetProduct.ContainsKey(prod.Id))
                                continue;
                            TargetProduct.Add(prod.Id, new SaleStats { Stat = new List<SalePerStoreAndProduct>() });
                        }
                    }
                    if(TargetProduct.Count > 0)
                    {
                        var globalStats = SaleStats.GetStatsSince(from, to);

                        foreach(var saleStats in globalStats)
                        {
                            // Stops at the first entry dated after the end of the range; the
                            // entries are read as ordered by date.
                            if(saleStats.Date > to)
                                break;
                            foreach(var perStoreAndProduct in saleStats.Stat)
                            {
                                if(TargetProduct.TryGetValue(perStoreAndProduct.IdProduct, out var stats))
                                    stats.Stat.Add(perStoreAndProduct);
                            }
                        }
                        foreach(var idProduct in TargetProduct.Keys)
                        {
                            var product = Product.Cache(idProduct);
                            var stats = TargetProduct[idProduct];
                            // Row layout is code, title, then a quantity and a total for each
                            // store with access, then the overall quantity and total; with two
                            // stores a row has 2 + 4 + 2 = 8 cells.
                            var row = new List<object>() {product.Code, product.Title};
                            if(DatabaseInterface.IsMultipleStore)
                            {
                                foreach(var store in DatabaseInterface.StoresWithAccess)
                                {
                                    row.Add(stats.Stat.Where(s => s.IdStore == store.Id).Sum(s => s.Qty));
                                    row.Add(stats.Stat.Where(s => s.IdStore == store.Id).Sum(s => s.Total));
                                }
                            }
                            row.Add(stats.Stat.Sum(s => s.Qty));
                            row.Add(stats.Stat.Sum(s => s.Total));
                            jsonResp.aaData.Add(row.ToArray());
                        }
                    }
                }

                var ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(DataTableJsonResponseObject));
                ser.WriteObject(context.Response.OutputStream, jsonResp);
            }
            catch(Exception ex)
            {
                ExceptionLog.Log(this.GetType().ToString(), ex);
                // Logs the failure and rethrows, so the request still fails after logging.
                throw;
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
