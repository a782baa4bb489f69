namespace WebSite.Admin.import
{
    public partial class ImportLPos
    {
        protected global::System.Web.UI.WebControls.FileUpload FileUploadDBScript;

        protected global::System.Web.UI.WebControls.FileUpload fileUploadFichierParentEnfant;

        protected global::System.Web.UI.WebControls.FileUpload FileUploadQty;

        protected global::System.Web.UI.WebControls.Button cmdImport;
    }
}
