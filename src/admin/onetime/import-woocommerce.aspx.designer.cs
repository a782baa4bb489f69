namespace WebSite.Admin.onetime
{
    public partial class ImportWooCommerce
    {
        protected global::System.Web.UI.WebControls.TextBox txtDbName;

        protected global::System.Web.UI.WebControls.TextBox txtDbUsername;

        protected global::System.Web.UI.WebControls.TextBox txtDebPassword;

        protected global::System.Web.UI.WebControls.TextBox txtWordPressPrefix;

        protected global::System.Web.UI.WebControls.Button cmdTestConnection;

        protected global::System.Web.UI.WebControls.Button cmdImportProduct;

        protected global::System.Web.UI.WebControls.Button cmdImportCustomer;
    }
}
