namespace WebSite.Admin.import
{
    public partial class ImportSage
    {
        protected global::System.Web.UI.WebControls.FileUpload FileUploadClient;

        protected global::System.Web.UI.WebControls.Button cmdImportClient;

        protected global::System.Web.UI.WebControls.FileUpload FileUploadInventory;

        protected global::System.Web.UI.WebControls.Button cmdImportInventory;
    }
}
