/*
 * Lets the employee report page load only for sessions holding the employee-report permission.
 */
using Pos.Shared;
using System;
using c = Pos.Shared;
using Oblelor;

namespace WebSite.Admin.report
{
    public partial class Employees : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.EnsurePermission(Permission.ReportEmployee);
        }
    }
}
