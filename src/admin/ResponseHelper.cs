/*
 * Extension on HttpResponse that either redirects normally or, when a window target or features
 * are given, opens the URL through a startup script that calls window.open.
 */
using System;
using System.Web;
using System.Web.UI;

namespace WebSite.Admin
{
    public static class ResponseHelper
    {
        public static void Redirect(this HttpResponse response, string url, string target, string windowFeatures)
        {
        
            // A plain server redirect is used when the target is empty or "_self" in any letter
            // case and no window features are given.
            if ((String.IsNullOrEmpty(target) || target.Equals("_self", StringComparison.OrdinalIgnoreCase)) && String.IsNullOrEmpty(windowFeatures))
            {
           
                response.Redirect(url);
            }
            else
            {
                // The cast yields null when there is no current handler. A handler that is not a
                // Page throws InvalidCastException instead of the exception below.
                Page page = (Page)HttpContext.Current.Handler;

                if (page == null)
                {
                    throw new InvalidOperationException("Cannot redirect to new window outside Page context.");
                }
                // Turns app-relative paths such as "~/x" into a path the browser can use.
                url = page.ResolveClientUrl(url);

                string script;
                if (!String.IsNullOrEmpty(windowFeatures))
                {
                    script = @"window.open(""{0}"", ""{1}"", ""{2}"");";
                }
                else
                {
                    script = @"window.open(""{0}"", ""{1}"");";
                }

                script = String.Format(script, url, target, windowFeatures);
                // The fixed key and type allow only one such script per page. A second call with
                // the same key is not registered again.
                ScriptManager.RegisterStartupScript(page, typeof(Page), "Redirect", script, true);
            }
        }
    }
}
