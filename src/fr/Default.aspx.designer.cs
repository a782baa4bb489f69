namespace WebSite.Fr
{
    public partial class _default
    {
        protected global::System.Web.UI.WebControls.Literal productTemplateStars;
        protected global::System.Web.UI.WebControls.Literal productTemplateNew;
        protected global::System.Web.UI.WebControls.Literal templatePromotion;
        protected global::System.Web.UI.WebControls.Literal templateOutOfStock;
        protected global::System.Web.UI.WebControls.Literal templatePreOrder;
        protected global::System.Web.UI.WebControls.Literal lblPubs2;
        protected global::System.Web.UI.WebControls.Literal lblPubs;
    }
}
