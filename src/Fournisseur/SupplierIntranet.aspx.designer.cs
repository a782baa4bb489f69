namespace WebSite.Fournisseur
{
    public partial class PageSupplierIntranet
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divLogin;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divIdentification;

        protected global::System.Web.UI.WebControls.TextBox txtEmail;

        protected global::System.Web.UI.WebControls.Button cmdIdentification;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divAuthentification;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divIdentificationFailed;

        protected global::System.Web.UI.WebControls.Button cmdTryAnotherEmail;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divIdentificationSuccess;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divEnterPassword;

        protected global::System.Web.UI.WebControls.TextBox txtPassword;

        protected global::System.Web.UI.WebControls.Button cmdConnect;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divInfoRequestPassword;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl lblIfPasswordLost;

        protected global::System.Web.UI.WebControls.Button cmdSendPassword;

        protected global::System.Web.UI.WebControls.Button cmdChangeEmail;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divReport;

        protected global::System.Web.UI.WebControls.Button cmdLogOut;

        protected global::System.Web.UI.WebControls.DropDownList lstStore;

        protected global::WebSite.Admin.ucDateRangePicker ucDateRangePicker1;
    }
}
