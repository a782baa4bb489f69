/*
 * Limits the inventory report page to sessions holding the sales-report permission.
 */
using Oblelor.Admin.Api.Reports;
using Pos.Shared;
using System;

namespace WebSite.Admin.report
{
    public partial class Inventory : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            EnsurePermission(Pos.Shared.Permission.ReportSales);
        }
    }
}
