/*
 * Adds or deletes a custom redirect rule from query-string parameters, then always answers with
 * the rendered HTML of the current rule list, or with an error message block if anything throws.
 * For additions, absolute targets on a foreign host are kept as full URLs. Targets on the current
 * site or under the listed domain suffix, and relative targets, are reduced to a path and query.
 */
using Pos.Shared;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;

namespace WebSite.Admin
{
    public class AjaxRedirectManager : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/html";
            try
            {
                switch(context.Request.QueryString["action"])
                {
                    case "add":
                        var r = new CustomRedirect();
                        r.Prefix = context.Request.QueryString["prefix"];
                        r.Redirect = context.Request.QueryString["redirect"];

                        Uri uri = null;
                        var currentServer = new Uri(Settings.Current.WebSite);
                        if(r.Redirect.StartsWith("http", StringComparison.CurrentCultureIgnoreCase) && Uri.TryCreate(r.Redirect, UriKind.Absolute, out uri))
                        {
                            // external database
                            if(Pos.Shared.Util.Contains(uri.Host, ".oblelor.com", StringComparison.CurrentCultureIgnoreCase) || uri.Host.Equals(currentServer.Host, StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Clearing uri sends own-site targets through the relative branch
                                // below, so only their path and query are stored.
                                uri = null;
                            }
                            else
                            {
                                r.Redirect = uri.ToString();
                            }
                        }
                        if(uri == null)
                        {
                            // Relative targets resolve against the configured site; with the site
                            // at its root, "promo?x=1" becomes "/promo?x=1".
                            uri = new Uri(currentServer, r.Redirect);
                            r.Redirect = uri.PathAndQuery;
                        }

                        // Rules with a blank prefix or target are not saved, yet the list is still
                        // returned.
                        if(!string.IsNullOrWhiteSpace(r.Prefix) && !string.IsNullOrWhiteSpace(r.Redirect))
                        {
                            r.Save();
                        }
                        break;
                    case "delete":
                        // A missing or non-numeric id becomes 0.
                        var id = Util.StrToInt(context.Request.QueryString["id"], 0);
                        CustomRedirect.Delete(id);
                        break;
                }
                context.Response.Write(CustomRedirect.RenderHtml());
            }
            catch(Exception ex)
            {
                context.Response.Write(new UserMessage(MsgCategory.ERROR, ex.Message, "Erreur de sauvegarde").ToHtml());
            }
        }

        public bool IsReusable {
            get {
                return false;
            }
        }
    }
}
