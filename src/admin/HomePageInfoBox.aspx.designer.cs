namespace WebSite.Admin {
    
    
    public partial class HomePageInfoBox {
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden txtMessageBoxId;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden txtLang;
        protected global::System.Web.UI.WebControls.TextBox txtTitle1;
        protected global::System.Web.UI.WebControls.TextBox txtTitle2;
        protected global::System.Web.UI.WebControls.FileUpload file;
        protected global::System.Web.UI.WebControls.TextBox txtUrl;
        protected global::System.Web.UI.WebControls.TextBox txtDisplayOrder;
        protected global::System.Web.UI.WebControls.Button cmdSaveBox;
    }
}
