/*
 * Limits the InventoryAdjustement report page to sessions holding the sales-report permission.
 */
using Oblelor;
using System;

namespace WebSite.Admin.report
{
    public partial class InventoryAdjustement : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            EnsurePermission(Pos.Shared.Permission.ReportSales);
        }
    }
}
