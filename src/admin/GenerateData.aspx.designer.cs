namespace WebSite.Admin {
    
    
    public partial class GenerateData {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Button cmdGenerateCustomer;
        protected global::System.Web.UI.WebControls.Button cmdGenerateSale;
        protected global::System.Web.UI.WebControls.Button cmdReceiveStock;
    }
}
