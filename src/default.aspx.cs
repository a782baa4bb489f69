using Pos.Shared;
using System;

namespace WebSite
{
    public class _default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Settings t = Settings.Current;
            if(t.TmpPage)
            {
                Server.Transfer("homepage.aspx");
                return;
            }
            if (!string.IsNullOrWhiteSpace(t.UrlExternal))
            {
                Response.AddHeader("X-Oblelor-Redirect", "External site configured: " + t.UrlExternal);

                Response.Redirect(t.UrlExternal);
                return;
            }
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
