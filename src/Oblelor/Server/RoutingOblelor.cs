using System.Text.RegularExpressions;
using System.Web;
using System.Web.Routing;

namespace Oblelor.Server
{
    /// <summary>
    /// The product pages: /{lang}/p/{id}/{desc} and /{lang}/p/{productKey} go to that language's
    /// Product.aspx, with the route values Id or ProductKey, Desc and Raw (the path asked).
    /// The listings at the addresses ProductListing.ToUrl makes go to that language's Listing.aspx.
    /// Both find their ProductListing in Context.Items["ProductListing"].
    /// </summary>
    public class RoutingOblelor : RouteBase
    {
        private static readonly Regex Pattern = new Regex(@"^/(fr|en)/p/(?:(\d+)(?:/([^/]*))?|([^/]+))/?$", RegexOptions.IgnoreCase);
        private static readonly Regex ListingPattern = new Regex(@"^/(fr|en)/(?:(?:c|m|Promo)/\d+(?:/[^/]*)?|Promos|Liquidation|Rabais|Nouveautes|Favoris|Search\.aspx)/?$", RegexOptions.IgnoreCase);

        public override RouteData GetRouteData(HttpContextBase httpContext)
        {
            var path = httpContext.Request.Path;
            var listing = ListingPattern.Match(path);
            if (listing.Success)
            {
                httpContext.Items["ProductListing"] = new Pos.Shared.ProductListing(path, Oblelor.GlobalDb.DefaultNotNull);
                return new RouteData(this, new PageRouteHandler($"~/{listing.Groups[1].Value.ToLowerInvariant()}/Listing.aspx", false));
            }
            var match = Pattern.Match(path);
            if (!match.Success)
            {
                return null;
            }
            httpContext.Items["ProductListing"] = new Pos.Shared.ProductListing(Oblelor.GlobalDb.DefaultNotNull);
            var lang = match.Groups[1].Value.ToLowerInvariant();
            var data = new RouteData(this, new PageRouteHandler($"~/{lang}/Product.aspx", false));
            data.Values["Raw"] = path;
            if (match.Groups[2].Success)
            {
                data.Values["Id"] = match.Groups[2].Value;
                data.Values["Desc"] = match.Groups[3].Value;
            }
            else
            {
                data.Values["ProductKey"] = match.Groups[4].Value;
                data.Values["Desc"] = match.Groups[4].Value;
            }
            return data;
        }

        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values) => null;
    }
}
