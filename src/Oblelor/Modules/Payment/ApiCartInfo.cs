/*
 * Answers a cart summary from the session as JSON; a single instance serves every request, since
 * it keeps no state of its own.
 */
using System.Web;
using System.Web.Routing;
using System.Web.SessionState;
using Newtonsoft.Json;
using WebSite;

namespace Oblelor.Modules.Payment
{
    /// <summary>ajax/loginStatus.axd: whether the visitor is signed in, and the cart's item count and subtotal.</summary>
    public class ApiCartInfo : IRouteHandler, IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable => true;

        public IHttpHandler GetHttpHandler(RequestContext requestContext) => this;

        public void ProcessRequest(HttpContext context)
        {
            // The session's current order is read as it is, and IsLogged is true for any non-zero
            // customer id.
            var cart = SessionVariable.CurrentOrder;
            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(new
            {
                IsLogged = SessionVariable.CurrentCustomerId != 0,
                cart.NbItems,
                cart.SubTotalItem,
            }));
        }
    }
}
