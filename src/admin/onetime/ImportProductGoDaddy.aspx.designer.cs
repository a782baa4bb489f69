namespace WebSite.Admin.onetime
{
    public partial class ImportProductGoDaddy
    {
        protected global::System.Web.UI.WebControls.TextBox txtUrl;

        protected global::System.Web.UI.WebControls.Button cmdImport;
    }
}
