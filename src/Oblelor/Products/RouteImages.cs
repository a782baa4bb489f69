/*
 * Serves images stored in the images table at /i/{id} with an image extension. GetRouteData
 * matches the path and parses the id, GetHttpHandler passes the id on through HttpContext.Items,
 * and ProcessRequest reads the bytes and may shrink them.
 */
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Routing;
using WebSite;

namespace Oblelor.Products
{
    /// <summary>/i/{id}.jpg: the image #id of the table images; with ?size=, scaled down so that neither side exceeds size pixels.</summary>
    public class RouteImages : RouteBase, IRouteHandler, IHttpHandler
    {
        /// <summary>
        /// Only digits form the id, and the extension must be one of those listed, in any case.
        /// </summary>
        private static readonly Regex Pattern = new Regex(@"^/i/(\d+)\.(jpg|jpeg|png|gif|webp)$", RegexOptions.IgnoreCase);

        public bool IsReusable => true;

        public override RouteData GetRouteData(HttpContextBase httpContext)
        {
            var match = Pattern.Match(httpContext.Request.Path);
            if (!match.Success)
            {
                return null;
            }
            var data = new RouteData(this, this);
            // A number beyond the int range makes int.Parse throw here.
            data.Values["id"] = int.Parse(match.Groups[1].Value);
            return data;
        }

        /// <summary>
        /// Returns null, so this route never builds outgoing URLs.
        /// </summary>
        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values) => null;

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            requestContext.HttpContext.Items["imageId"] = requestContext.RouteData.Values["id"];
            return this;
        }

        public void ProcessRequest(HttpContext context)
        {
            var image = Sql.ExectScalar("select data from images where id = @id", new SqlParameter("@id", (int)context.Items["imageId"])) as byte[];
            if (image == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            // A missing or invalid size gives 0, which serves the stored bytes unchanged.
            var size = Pos.Shared.Util.StrToInt(context.Request.QueryString["size"], 0);
            if (size > 0)
            {
                using (var stream = new System.IO.MemoryStream(image))
                using (var img = System.Drawing.Image.FromStream(stream))
                {
                    // When the compression returns null, the original bytes are kept.
                    image = Pos.Shared.Images.CompressToJpg(img, image.Length, size) ?? image;
                }
            }
            // The content type follows the extension in the requested path.
            context.Response.ContentType = MimeMapping.GetMimeMapping(context.Request.Path);
            // Public caching lets browsers and proxies keep the image.
            context.Response.Cache.SetCacheability(HttpCacheability.Public);
            context.Response.BinaryWrite(image);
        }
    }
}
