namespace WebSite.Fr
{
    public partial class POS_VoirList
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divEmptyList;
        protected global::System.Web.UI.WebControls.Literal templateWishList;
    }
}
