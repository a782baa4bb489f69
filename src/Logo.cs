/*
 * Serves one fixed JPEG image for every request. An optional id parameter is first parsed as a
 * GUID, and a malformed value is only logged, so the image is still sent.
 */
using System;
using System.Web;
using System.Web.SessionState;
using Newsletter;

namespace WebSite
{
    public class Logo : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            string id = context.Request["id"];
            if (!string.IsNullOrEmpty(id))
            {
                try
                {
                    var idGuid = new Guid(id);
                }
                catch (Exception ex)
                {
                    ExceptionLog.Log($@"Cannot log campaign hit to ID: {id}", ex);
                }

            }

            context.Response.ContentType = "image/jpeg";
            context.Response.WriteFile(context.Server.MapPath("/images/journal/entete.jpg"));
        }

        public bool IsReusable
        {
            // False tells ASP.NET not to reuse this handler instance across requests.
            get { return false; }
        }
    }
}
