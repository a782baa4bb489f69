/*
 * Limits the notifications-by-customer report page to sessions holding the notifications-report
 * permission.
 */
using Oblelor;
using System;

namespace WebSite.Admin.report
{
    public partial class NotificationsByCustomer : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            EnsurePermission(Pos.Shared.Permission.ReportNotifications);
        }
    }
}
