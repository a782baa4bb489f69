namespace WebSite.Admin.onetime
{
    public partial class ImportSupplierBest
    {
        protected global::System.Web.UI.WebControls.FileUpload FileUpload1;

        protected global::System.Web.UI.WebControls.Button cmdImport;
    }
}
