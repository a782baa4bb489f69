namespace WebSite.Admin
{
    public partial class MailChimpAdmin
    {
        protected global::System.Web.UI.WebControls.TextBox txtApiKey;

        protected global::System.Web.UI.WebControls.Button cmdTest;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divLists;

        protected global::System.Web.UI.WebControls.DropDownList lstList;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divCompare;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl lblOblelorCount;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl lblListName;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl lblMailChimpCount;

        protected global::System.Web.UI.WebControls.Button cmdTransferToMailChimp;

        protected global::System.Web.UI.WebControls.Button cmdSyncUnsubscribe;
    }
}
