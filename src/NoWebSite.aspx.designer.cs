namespace WebSite
{
    public partial class NoWebSite
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
