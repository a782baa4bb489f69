namespace WebSite.Admin
{
    public partial class AdminMP
    {
        protected global::System.Web.UI.HtmlControls.HtmlLink linkCSS;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder head;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl actions;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor lnkInstall;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor lnkInvoices;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder cp;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder cpFooter;
    }
}
