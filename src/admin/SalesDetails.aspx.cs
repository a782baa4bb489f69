/*
 * Sets up the sales details page. It passes the page's query URL to its script and declares
 * LastDay as its default report time frame.
 */
using Pos.Shared;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebSite.Model;

namespace WebSite.Admin
{
    public partial class SalesDetails : System.Web.UI.Page
    {
        public const Oblelor.Admin.Api.Reports.AdminReportDefaultTimeFrame TimeFrame = Oblelor.Admin.Api.Reports.AdminReportDefaultTimeFrame.LastDay;
        protected void Page_Load(object sender, EventArgs e)
        {

            UtilWeb.RegisterJavascriptVariable(this, "_urlQuery", "/Admin/SalesDetails");
        }
    }
}
