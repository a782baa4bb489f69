namespace WebSite.Admin.import
{
    public partial class ImportSnipCart
    {
        protected global::System.Web.UI.WebControls.FileUpload FileUpload1;

        protected global::System.Web.UI.WebControls.Button cmdImport;
    }
}
