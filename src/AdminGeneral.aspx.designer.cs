namespace WebSite
{
    public partial class AdminGeneral
    {
        protected global::System.Web.UI.WebControls.Button cmdPosUpdate;
        protected global::System.Web.UI.WebControls.Button cmdSetDatabaseReset;
        protected global::System.Web.UI.WebControls.Button cmdRequestError;
        protected global::System.Web.UI.WebControls.Button cmdInProcess;
        protected global::System.Web.UI.WebControls.Button cmdRecalculateInTransfer;
        protected global::System.Web.UI.WebControls.Button cmdRecalculateCreditNote;
        protected global::System.Web.UI.WebControls.Button cmdProductCustomAttributCleanup;
        protected global::System.Web.UI.WebControls.Button cmdTakeInventoryFromLinkedProduct;
        protected global::System.Web.UI.WebControls.CheckBox chkSimuateServerDown;
        protected global::System.Web.UI.WebControls.Button cmdCheckSSL;
        protected global::System.Web.UI.WebControls.Button cmdReloadSettings;
        protected global::System.Web.UI.WebControls.TextBox txtCategoryToSetVisibleOnline;
        protected global::System.Web.UI.WebControls.Button cmdSetVisible;
        protected global::System.Web.UI.WebControls.TextBox txtCategoryRemoveAttrib;
        protected global::System.Web.UI.WebControls.Button cmdCategoryRemoveAttrib;
        protected global::System.Web.UI.WebControls.TextBox txtAbandonCartNbDays;
        protected global::System.Web.UI.WebControls.Button cmdAbandonCart;
        protected global::System.Web.UI.WebControls.Button cmdStickerPriceWithNoRebate;
        protected global::System.Web.UI.WebControls.Button cmdFlipAddressAndNote;
        protected global::System.Web.UI.WebControls.Button cmdDeleteAtribLittleUsed;
        protected global::System.Web.UI.WebControls.Button cmdSetAllAttribNotAssignedToNewProduct;
        protected global::System.Web.UI.WebControls.Button cmdProductCleanupInvalidData;
        protected global::System.Web.UI.WebControls.Button cmdDeleteOldMessage;
        protected global::System.Web.UI.WebControls.Button cmdRecalculateInventorySinceLastInventory;
        protected global::System.Web.UI.WebControls.Button cmdWishListCleanup;
        protected global::System.Web.UI.WebControls.Button cmdDeleteCustomer;
        protected global::System.Web.UI.WebControls.Button cmdRemoveProductCodeFromTitle;
        protected global::System.Web.UI.WebControls.Button cmdRemoveManufacturerFromTitle;
        protected global::System.Web.UI.WebControls.Button chkNormalizedProductTitleCapitalization;
        protected global::System.Web.UI.WebControls.Button cmdNormalizePhone;
        protected global::System.Web.UI.WebControls.Button cmdSiteMap;
        protected global::System.Web.UI.WebControls.Button cmdError;
        protected global::System.Web.UI.WebControls.Button cmdSetDefaultCategory;
        protected global::System.Web.UI.WebControls.Button cmdDeleteExpiredPromotion;
        protected global::System.Web.UI.WebControls.Button cmdDeleteProductDoubleProductcode;
        protected global::System.Web.UI.WebControls.Button cmdPunchOut;
    }
}
