/*
 * Returns the rows of a DataTables grid as a JSON object. AdminReportUtil.GetDateFromTo turns the
 * request into a from/to range with SalesDetails.TimeFrame, and that range selects the sales
 * transactions. Each line of each transaction the session may see becomes one array in aaData.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using Oblelor.Admin.Api.Reports;

namespace WebSite.Admin
{
    /// <summary>
    /// The lines of admin/SalesDetails.aspx: DataTables rows, one per line of the sales of the
    /// range (yesterday by default), of the stores the session may see.
    /// </summary>
    public class AjaxSalesDetailsHandler : Oblelor.Api.ApiBaseJson, IReadOnlySessionState, IRequiresSessionState
    {
        public AjaxSalesDetailsHandler() : base(true)
        {
        }

        public override string HandlerPath => "admin/SalesDetails";

        public override object _ProcessRequest(HttpContext context)
        {
            AdminReportUtil.GetDateFromTo(context, out var from, out var to, SalesDetails.TimeFrame, true);
            var json = new DataTableJsonResponseObject { aaData = new List<object[]>() };
            foreach (var transaction in Pos.Shared.Transaction.FindByDate(from, to, Pos.Shared.TransactionType.Sales))
            {
                // Store access is checked per transaction after the query, which returns the sales
                // of every store. A session with access to all stores skips the per-store check.
                if (!SessionVariable.HasAccessToAllStores && !SessionVariable.HasAccess(transaction.IdStore)) continue;
                transaction.LoadLines();
                foreach (var line in transaction.Lines)
                {
                    // The fields of the transaction repeat on each of its lines, and its date is
                    // sent as UTC Unix time. A line whose Product is null gets a null code and
                    // falls back to its Desc for the title, and the two taxes are summed.
                    json.aaData.Add(new object[]
                    {
                        transaction.Id,
                        Pos.Shared.Util.DateTimeToUnixTime(transaction.DateCreated.ToUniversalTime()),
                        Db.Stores.GetStoreName(transaction.IdStore),
                        Db.Customers.GetName(transaction.IdCustomer),
                        transaction.Employee,
                        line.Product?.Code,
                        line.Product?.Title ?? line.Desc,
                        line.Qty,
                        line.UnitPrice,
                        line.Discount,
                        line.SubTotal,
                        line.Tax1 + line.Tax2,
                        transaction.IsWeb,
                    });
                }
            }
            return json;
        }
    }
}
