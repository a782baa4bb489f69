namespace WebSite.Admin
{
    public partial class MemoryStats
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
