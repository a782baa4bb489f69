namespace WebSite.Admin.import
{
    public partial class ImportSquare
    {
        protected global::System.Web.UI.WebControls.FileUpload FileUploadImport;

        protected global::System.Web.UI.WebControls.Button cmdImport;

        protected global::System.Web.UI.WebControls.TextBox txtSquareApikey;

        protected global::System.Web.UI.WebControls.CheckBox chkImportNew;

        protected global::System.Web.UI.WebControls.CheckBox chkUpdate;

        protected global::System.Web.UI.WebControls.CheckBox chkImportTitle;

        protected global::System.Web.UI.WebControls.CheckBox chkImportPhotos;

        protected global::System.Web.UI.WebControls.CheckBox chkImportInventory;

        protected global::System.Web.UI.WebControls.Button cmdImportViaApiKey;
    }
}
