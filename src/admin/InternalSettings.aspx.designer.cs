namespace WebSite.Admin
{
    public partial class InternalSettings
    {
        protected global::System.Web.UI.WebControls.DropDownList lstGroupProducts;

        protected global::System.Web.UI.WebControls.CheckBox chkGroupInactiveProduct;

        protected global::System.Web.UI.WebControls.CheckBox chkPrixAvecTaxes;

        protected global::System.Web.UI.WebControls.CheckBox chkEnableExpirationPerStore;

        protected global::System.Web.UI.WebControls.TextBox txtEnableRecycleProductCategory;

        protected global::System.Web.UI.WebControls.CheckBox chkModulePortfolio;

        protected global::System.Web.UI.WebControls.CheckBox chkModulePortfolioCanCreated;

        protected global::System.Web.UI.WebControls.TextBox txtMySqlDatabase;

        protected global::System.Web.UI.WebControls.TextBox txtMySqlUsername;

        protected global::System.Web.UI.WebControls.TextBox txtMySqlPassword;

        protected global::System.Web.UI.WebControls.Button cmdSave;
    }
}
