namespace WebSite.Admin.import
{
    public partial class ImportSMS
    {
        protected global::System.Web.UI.WebControls.FileUpload FileUploadProduct;

        protected global::System.Web.UI.WebControls.Button cmdImportProducts;

        protected global::System.Web.UI.WebControls.FileUpload FileUploadInventory;

        protected global::System.Web.UI.WebControls.Button cmdImportInventory;

        protected global::System.Web.UI.WebControls.FileUpload FileUploadSupplier;

        protected global::System.Web.UI.WebControls.Button cmdImportSupplier;
    }
}
