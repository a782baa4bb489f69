using System.Web.UI;

namespace Oblelor.Modules.Favicon
{
    /// <summary>The links to the site's icon, in a master page's head (FaviconModule.Links).</summary>
    public class FaviconLinks : Control
    {
        protected override void Render(HtmlTextWriter writer) => writer.Write(FaviconModule.Links);
    }
}
