namespace WebSite.Admin.onetime
{
    public partial class ImportOpenCart
    {
        protected global::System.Web.UI.WebControls.TextBox txtDbName;

        protected global::System.Web.UI.WebControls.TextBox txtDbUsername;

        protected global::System.Web.UI.WebControls.TextBox txtDebPassword;

        protected global::System.Web.UI.WebControls.Button cmdTestConnection;

        protected global::System.Web.UI.WebControls.Button cmdImportProduct;
    }
}
