/*
 * HTTP handler that streams point-of-sale data as deflate-compressed protobuf. The query value
 * type picks the dataset: internet orders, transactions, or sale statistics. Each sender parses
 * its own query values, with zero or null meaning that no filter applies. It then writes one
 * serialized list to the response stream. An unknown or missing type produces an empty compressed
 * body. Exceptions are logged and rethrown.
 */
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Web;

namespace WebSite
{
    public class PosDownload : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            // The filter wraps everything written afterwards, so clients must inflate the body
            // before protobuf-decoding it.
            context.Response.Filter = new DeflateStream(context.Response.Filter, CompressionMode.Compress);
            context.Response.ContentType = "application/octet-stream";
            string type = context.Request.QueryString["type"];
            try
            {
                switch (type)
                {
                    case "InternetOrder":
                        SendInternetOrder(context.Request.QueryString, context.Response.OutputStream);
                        break;
                    case "Transaction":
                        SendTransactions(context.Request.QueryString, context.Response.OutputStream);
                        break;
                    case "SaleStats":
                        {
                            // A nonzero from selects an explicit range, where from and to are
                            // DateTime tick counts. A missing to parses to 0, which is
                            // DateTime.MinValue. Without from, the statistics are grouped by week,
                            // defaulting to 27 weeks.
                            long from = Util.StrToInt64(context.Request.QueryString["from"], 0);
                            if (from != 0)
                            {
                                long to = Util.StrToInt64(context.Request.QueryString["to"], 0);
                                SendSaleStats(context.Response.OutputStream, new DateTime(from), new DateTime(to));
                            }
                            else
                            {
                                SendSaleStats(context.Response.OutputStream, Util.StrToInt(context.Request.QueryString["nbWeeks"], 27));
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("Error in PosDownload", ex);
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

        private static void SendSaleStats(Stream stream, DateTime from, DateTime to)
        {
            // Statistics are recomputed up to today before reading. Stats dated after to are then
            // removed, and the list is reversed before serialization.
            SaleStats.RecomputeToDate();
            List<SaleStats> stats = SaleStats.GetStatsSince(from);
            stats.RemoveAll(sale => sale.Date > to);
            stats.Reverse();
            ProtoBufUtil.SendToStream(stream, stats);
        }

        private static void SendSaleStats(Stream stream, int nbWeeks)
        {
            SaleStats.RecomputeToDate();
            const int WeekInDay = 7;
            // Example: 27 weeks gives 27*7-1 = 188, and counting from 188 days ago through today
            // covers 189 days, exactly 27 weeks. The first day of the week is tomorrow's weekday,
            // so each weekly group ends on today's weekday.
            int nbDays = nbWeeks * WeekInDay - 1;
            DayOfWeek firstDayOfWeek = DateTime.Today.AddDays(1).DayOfWeek;
            var grouped = SaleStats.GroupByWeek(SaleStats.GetStatsSince(DateTime.Today.AddDays(-nbDays)), firstDayOfWeek);
            grouped.Reverse();
            ProtoBufUtil.SendToStream(stream, grouped);
        }

        private static void SendInternetOrder(System.Collections.Specialized.NameValueCollection queryString, Stream stream)
        {
            // A missing or non-numeric status or customer leaves 0. The result is capped at 1000
            // orders.
            int.TryParse(queryString["status"], out int istatus);
            int.TryParse(queryString["idCustomer"], out int icustomer);
            var orders = InternetOrder.FindByStatus((InternetOrderStatus)istatus, 1000, icustomer);
            ProtoBufUtil.SendToStream(stream, orders);
        }

        private static void SendTransactions(System.Collections.Specialized.NameValueCollection queryString, Stream stream)
        {
            int invoice = Util.StrToInt(queryString["invoice"], 0);
            int idProduct = Util.StrToInt(queryString["idProduct"], 0);
            int idCustomer = Util.StrToInt(queryString["idCustomer"], 0);
            int idCategory = Util.StrToInt(queryString["idCategory"], 0);
            int idReservation = Util.StrToInt(queryString["idReservation"], 0);
            decimal amount1 = Util.StrToDecimal(queryString["amount1"]);
            decimal amount2 = Util.StrToDecimal(queryString["amount2"]);
            string stores = queryString["idStores"];
            string search = queryString["search"];
            List<int> idStores = null;
            if (stores != null)
            {
                // The store and register lists are comma-separated ids. int.Parse throws on a
                // non-numeric entry, and that exception is logged and rethrown by ProcessRequest.
                idStores = stores.Split(',').Select(int.Parse).ToList();
            }
            string poss = queryString["idPoss"];
            List<int> idPoss = null;
            if (poss != null)
            {
                idPoss = poss.Split(',').Select(int.Parse).ToList();
            }
            DateTime from = Util.StrToDate(queryString["from"]);
            DateTime to = Util.StrToDate(queryString["to"]);
            TransactionType type = (TransactionType)Util.StrToInt(queryString["ttype"], 0);
            int limit = Util.StrToInt(queryString["limit"]);
            TransactionSearchOptions options = (TransactionSearchOptions)Util.StrToInt(queryString["options"], 0);
            // A product or category id of 0 is passed as null rather than as a one-element array.
            var transactions = Transaction.Find(invoice, idStores, idPoss, amount1, amount2, idProduct == 0 ? null : new int[] { idProduct },
                from, to, idCustomer, type, limit, options, idCategory == 0 ? null : new int[] { idCategory }, idReservation, search);

            // Lines are loaded only when an invoice number was given and exactly one transaction
            // matched, so a single-invoice lookup returns its details.
            if (invoice != 0 && transactions.Count == 1)
            {
                transactions.First().LoadLines();
            }

            ProtoBufUtil.SendToStream(stream, transactions);
        }
    }
}
