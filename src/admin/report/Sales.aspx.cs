/*
 * Shows the sales report to sessions with the sales-report permission and passes the private
 * ReportDisplayBarcodes setting to script as a boolean.
 */
using Pos.Shared;
using System;

namespace WebSite.Admin.report
{
    public partial class Sales : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Pos.Shared.Permission.ReportSales);
            UtilWeb.RegisterJavascriptVariable(this, "_displayBarcodes", Settings.Current.GetPrivate("ReportDisplayBarcodes", null).StrToBool());
        }
    }
}
