namespace WebSite.Admin.import
{
    public partial class ImportShopify
    {
        protected global::System.Web.UI.WebControls.FileUpload fileUploadProduct;

        protected global::System.Web.UI.WebControls.CheckBox chkImportUnpublished;

        protected global::System.Web.UI.WebControls.CheckBox chkUpdatePhotos;

        protected global::System.Web.UI.WebControls.CheckBox chkCreateProduct;

        protected global::System.Web.UI.WebControls.CheckBox chkAddPhotos;

        protected global::System.Web.UI.WebControls.Button cmdUpload;
    }
}
