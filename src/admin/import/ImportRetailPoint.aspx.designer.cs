namespace WebSite.Admin.import
{
    public partial class ImportRetailPoint
    {
        protected global::System.Web.UI.WebControls.FileUpload uploadFileLineX;

        protected global::System.Web.UI.WebControls.FileUpload uploadFileLineY;

        protected global::System.Web.UI.WebControls.FileUpload uploadFileLineZ;

        protected global::System.Web.UI.WebControls.FileUpload uploadFileMatrix;

        protected global::System.Web.UI.WebControls.FileUpload uploadFileCustomer;

        protected global::System.Web.UI.WebControls.FileUpload uploadFileGiftCardAndCreditNote;

        protected global::System.Web.UI.WebControls.CheckBox chkCombineXYZ;

        protected global::System.Web.UI.WebControls.CheckBox chkRemoveAttribUnused;

        protected global::System.Web.UI.WebControls.CheckBox chkOnlyInventory;

        protected global::System.Web.UI.WebControls.CheckBox chkYOver1000Only;

        protected global::System.Web.UI.WebControls.Button cmdGo;

        protected global::System.Web.UI.WebControls.DropDownList lstStore;

        protected global::System.Web.UI.WebControls.Button cmdImportMatricIdNotDigit;
    }
}
