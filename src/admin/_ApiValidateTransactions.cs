/*
 * Looks for unbalanced invoices in a date range, by default from yesterday. For each active store
 * it compares net sales in the stored weekday report with a freshly computed sales summary. Only
 * stores where these differ have their invoices scanned. Each invoice whose debits and credits
 * differ becomes an Issue in the returned list.
 */
using Oblelor.Admin.Api.Reports;
using Oblelor.Api;
using Oblelor.Database;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Web;
using WebSite;

namespace WebSite.Admin
{
    public class ApiValidateTransactions : ApiBaseJson
    {
        public ApiValidateTransactions() : base(true)
        {
        }

        public override string HandlerPath
        {
            get
            {
                return "api/validate-transactions";
            }
        }

        public override object _ProcessRequest(HttpContext context)
        {
            AdminReportUtil.GetDateFromTo(context, out var from, out var to, AdminReportDefaultTimeFrame.FromYesterday, true);
            var historyReport = WebSite.Report.Get(from, ReportType.Weekday, ReportScope.Store, 0);

            var issues = new List<Issue>();

            foreach(var store in Db.Stores.ActiveStores)
            {
                var rep = historyReport.GetReportForStore(store.Id);
                var sum = SalesSummary.Get(new SalesSummaryRequest() { DateFrom = from, DateTo = to, IdStores = new int[] { store.Id}});

                if(rep.NetSales != sum.NetSales)
                {
                    var transactions = Transaction.Find(0, new[] { store.Id }, null, 0, 0, null, from, to, 0, TransactionType.Invoice, 0, 0, null, 0, null);
                    foreach(var t in transactions)
                    {
                        // Debit counts net sales, both taxes, and gift cards and deposits sold;
                        // credit counts payments and deposits used. Net 100 with taxes of 5 and
                        // 9.975 gives a debit of 114.975, so a 114.97 payment yields an issue with
                        // a difference of 0.005.
                        var debit = t.NetSales + t.Tax1 + t.Tax2 + t.Ext.GiftCardSold + t.Ext.SecurityDepositSold;
                        var credit = t.Payment.Total + t.Ext.SecurityDepositUsed;
                        if(debit != credit)
                        {
                            issues.Add(new Issue
							{
                                T = t,
								TotalCredit = credit,
								TotalDebit = debit,
							});
                        }
                    }
                }
            }

            return issues;
        }
    }

    public class Issue
    {
        /// <summary>
        /// The gap as an absolute value, the same whichever side is larger.
        /// </summary>
        public decimal Difference => Math.Abs(TotalCredit - TotalDebit);
		public decimal TotalDebit;
        public decimal TotalCredit;
        public Transaction T;
	}
}
