/*
 * Routes requests for the site root. TmpPage serves homepage.aspx in place, a configured external
 * URL is redirected to, and otherwise a permanent redirect goes to the French or English folder.
 * Each redirect carries an X-Oblelor-Redirect header stating why it was chosen.
 */
using Pos.Shared;
using System;

namespace WebSite
{
    public class _default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Settings settings = Settings.Current;
            if(settings.TmpPage)
            {
                // Server.Transfer keeps the requested URL and adds no reason header.
                Server.Transfer("homepage.aspx");
                return;
            }
            if (!string.IsNullOrWhiteSpace(settings.UrlExternal))
            {
                Response.AddHeader("X-Oblelor-Redirect", "External site configured: " + settings.UrlExternal);

                Response.Redirect(settings.UrlExternal);
                return;
            }
            // French is chosen when the language is French or the /en folder doesn't exist, so a
            // site without /en always goes to /fr/. RedirectPermanent sends a 301, which browsers
            // may cache.
            if (Translation.IsFrench || !System.IO.Directory.Exists(Server.MapPath("/en")))
            {
                Response.AddHeader("X-Oblelor-Redirect", $"Translation.IsFrench:{Translation.IsFrench} FolderExist: {System.IO.Directory.Exists(Server.MapPath("/en"))}");
                Response.RedirectPermanent("/fr/");
            }
            else
            {
                Response.AddHeader("X-Oblelor-Redirect", $"Translation.IsFrench:{Translation.IsFrench}");
                Response.RedirectPermanent("/en/");
            }
        }
    }
}
