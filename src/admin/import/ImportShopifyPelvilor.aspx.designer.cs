namespace WebSite.Admin.import
{
    public partial class ImportShopifyPelvilor
    {
        protected global::System.Web.UI.WebControls.FileUpload fileUploadProduct;

        protected global::System.Web.UI.WebControls.Button cmdUpload;
    }
}
