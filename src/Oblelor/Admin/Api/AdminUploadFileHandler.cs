/*
 * Accepts one upload from a signed-in employee, saves it under a random name in the uploads folder
 * and answers its URL as JSON.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Routing;
using Newtonsoft.Json;
using WebSite;

namespace Oblelor.Admin.Api
{
    /// <summary>admin/api/upload-image: stores the uploaded image under /images/uploads/ and answers its URL as "location".</summary>
    public class AdminUploadFileHandler : IRouteHandler, IHttpHandler
    {
        public const string Folder = "/images/uploads/";

        public bool IsReusable => true;

        public IHttpHandler GetHttpHandler(RequestContext requestContext) => this;

        public void ProcessRequest(HttpContext context)
        {
            // No employee in the session gives 401, and a request without files gives 400; nothing
            // is written in either case.
            if (SessionVariable.CurrentEmployee == null || context.Request.Files.Count == 0)
            {
                context.Response.StatusCode = SessionVariable.CurrentEmployee == null ? 401 : 400;
                return;
            }
            var file = context.Request.Files[0];
            // The guid name keeps uploads from clashing; only the extension of the sent name is
            // kept, in lower case.
            var name = Guid.NewGuid().ToString("N") + Path.GetExtension(file.FileName).ToLowerInvariant();
            // Creates the folder on first use and does nothing when it already exists.
            Directory.CreateDirectory(context.Server.MapPath(Folder));
            file.SaveAs(context.Server.MapPath(Folder + name));
            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(new { location = Folder + name }));
        }
    }
}
