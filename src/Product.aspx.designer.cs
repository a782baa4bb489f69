namespace WebSite
{
    public partial class ProductPage
    {
        protected global::System.Web.UI.WebControls.Label lblOutOfStock;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl lblPromotionDetail;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divAmount;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl cmdAddToCart;
        protected global::System.Web.UI.WebControls.Literal templatePromotion;
        protected global::System.Web.UI.WebControls.Literal templatePromotionSolde;
        protected global::System.Web.UI.WebControls.Literal templatePromotionLiquidation;
        protected global::System.Web.UI.WebControls.Literal templatePreOrder;
        protected global::System.Web.UI.WebControls.Literal templatePreOrder2;
        protected global::System.Web.UI.WebControls.Literal templateNew;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl sharePInterest;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl shareFaceBook;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divManufacturer;
        protected global::System.Web.UI.WebControls.Literal lblManufacturer;
        protected global::System.Web.UI.WebControls.Literal templateSmallImages;
        protected global::System.Web.UI.WebControls.Literal templateSuggestion;
        protected global::System.Web.UI.WebControls.Literal templateImages;
        protected global::System.Web.UI.WebControls.Literal templateImages2;
    }
}
