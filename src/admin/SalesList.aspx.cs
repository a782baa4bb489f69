/*
 * Requires the SALES permission each time the sales list page loads.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using WebSite.Model;
using Pos.Shared;
namespace WebSite.Admin
{
    public partial class SalesList : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            EnsurePermission(Permission.SALES);
        }
    }
}
