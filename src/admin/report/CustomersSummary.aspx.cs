/*
 * Opens the customers summary report to sessions with the sales-report permission, redirecting to
 * a default one-week range when needed.
 */
using Oblelor.Admin.Api.Reports;
using Pos.Shared;
using System;

namespace WebSite.Admin.report
{
    public partial class CustomersSummary : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            EnsurePermission(Pos.Shared.Permission.ReportSales);
            AdminReportUtil.RedirectToDefaultDateIfNeeded(
                Context,
                AdminReportDefaultTimeFrame.Week);
        }
    }
}
