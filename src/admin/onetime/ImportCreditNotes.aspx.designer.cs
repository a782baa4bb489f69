namespace WebSite.Admin.onetime
{
    public partial class ImportCreditNotes
    {
        protected System.Web.UI.WebControls.TextBox txtSeparator;
        protected System.Web.UI.WebControls.FileUpload FileUpload1;
        protected System.Web.UI.WebControls.Button cmdImport;
    }
}
