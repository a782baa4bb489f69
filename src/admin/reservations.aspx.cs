/*
 * Code-behind for the reservations page; on load it only requires the Administrator permission.
 */
using System;
using System.Web;
using WebSite;
using Pos.Shared;
using Oblelor;
using Oblelor.Modules.Worker;

namespace WebSite.Admin
{
    public partial class reservations : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Pos.Shared.Permission.Administrator);
        }
    }
}
