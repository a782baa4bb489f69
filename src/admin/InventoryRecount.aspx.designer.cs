namespace WebSite.Admin
{
    public partial class InventoryRecount
    {
        protected global::System.Web.UI.WebControls.DropDownList lstInventoryModeStoreStart;

        protected global::System.Web.UI.WebControls.Button cmdInventaireStart;

        protected global::System.Web.UI.WebControls.CheckBox chkExcludeRecycleProducts;

        protected global::System.Web.UI.WebControls.CheckBox chkRecycleProductsOnly;
    }
}
