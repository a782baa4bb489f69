namespace WebSite.Admin.import
{
    public partial class ImportFacebook
    {
        protected global::System.Web.UI.WebControls.Button cmdImport;
    }
}
