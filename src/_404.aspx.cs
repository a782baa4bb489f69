/*
 * Serves as the not-found page. It sets a 404 status, marks the page noindex, and takes the
 * requested path from aspxerrorpath, the decoded query string or the raw URL. A request under /en/
 * is redirected to the same path under /fr/ when no en folder exists, and an image handler miss
 * ends with a bare 404. A single-segment path can be permanently redirected to a configured site,
 * and every miss is logged with its referrer and user agent.
 */
using Pos.Shared;
using System;
using System.IO;
using System.Linq;
using System.Web;

namespace WebSite
{
    public partial class _404 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Without this, IIS would replace the response with its own error page because of the
            // 404 status.
            Response.TrySkipIisCustomErrors = true;
            Response.StatusCode = 404;

            this.Page.Header.Controls.Add(new System.Web.UI.HtmlControls.HtmlMeta() { Name = "robots", Content = "noindex,follow" });

            var path = Request.QueryString["aspxerrorpath"];
            // With no aspxerrorpath, the whole decoded query string is taken as the path, and a
            // leading "404;" is cut off below, so "404;/en/shop" becomes "/en/shop".
            if (path == null && Request.QueryString.Count > 0)
                path = HttpUtility.UrlDecode(Request.QueryString.ToString());
            if (path == null)
                path = Request.RawUrl;

            if (path.StartsWith("404;"))
                path = path.Substring(4);

            // Segments[0] is "/", so Segments[1] is the first path part, and "en/" trimmed to "en"
            // matches in any case. For example, /en/shop/ becomes /fr/shop/, and UriBuilder keeps
            // the host and query.
            if (Uri.TryCreate(Request.Url, path, out Uri uri) && uri.Segments.Length >= 2 && uri.Segments[1].TrimEnd('/').Equals("en", StringComparison.CurrentCultureIgnoreCase))
            {
                //If path to english that doesn't exist redirect to French instead of English

                if (!Directory.Exists(Server.MapPath("/en/")))
                {
                    var uriRedirect = new UriBuilder(uri);
                    var segments = uri.Segments.ToArray();
                    segments[1] = "fr/";
                    uriRedirect.Path = string.Join("", segments);

                    // Redirect ends the request, so the code below runs only when no redirect
                    // happened.
                    Response.Redirect(uriRedirect.ToString());
                }
            }

            //for some reason if we don't display anything on img.ashx, this page redirect to Error and it will kill image loading
            if (uri.LocalPath.EndsWith("img.ashx"))
            {
                Response.Clear();
                Response.StatusCode = 404;
                Response.Headers.Add("X-Oblelor-404", "Image not found");
                Response.End();
                return;
            }

            if (!string.IsNullOrWhiteSpace(path))
            {
                var wpRedirect = Settings.Current.GetPrivate("WordPressRedirect", null);
                if (!string.IsNullOrWhiteSpace(wpRedirect))
                {
                    var wpUri = new Uri(Request.Url, Request.RawUrl);
                    // A raw URL with one part after the root, such as /about, has the two Segments
                    // "/" and "about". Only such paths are sent permanently to the same path on
                    // the configured redirect base.
                    if (wpUri.Segments.Length == 2)
                    {
                        var redirect = new Uri(new Uri(wpRedirect), wpUri.AbsolutePath);
                        Response.RedirectPermanent(redirect.ToString());
                    }
                }
            }

            try
            {
                // A logging failure is ignored, so it cannot turn the 404 response into an error.
                Pos.LogFile.Log("404", $"{path} {Request.UrlReferrer} {Request.UserAgent}", newLine: true);
            }
            catch (Exception)
            {
            }
        }
    }
}
