/*
 * Base of the site's routed handlers. For each request the route hands out a new instance that
 * shares the router's database. ProcessRequest checks the admin sign-in before passing control to
 * the subclass's _PreProcessRequest.
 */
using System;
using System.Web;
using System.Web.Routing;
using Oblelor.Rpc;
using WebSite;

namespace Oblelor.Api
{
    /// <summary>
    /// A handler routed at its HandlerPath. One for the admin area answers 401 to a request that
    /// no signed-in employee makes.
    /// </summary>
    public abstract class ApiBase : IHttpHandler, IRouteHandler, IAjaxHandler, IRpc
    {
        private readonly bool _isForAdmin;

        protected ApiBase(bool isForAdmin = false)
        {
            _isForAdmin = isForAdmin;
        }

        public abstract string HandlerPath { get; }

        [Newtonsoft.Json.JsonIgnore]
        public IDatabase Db { get; set; } = GlobalDb.Default;

        [Newtonsoft.Json.JsonIgnore]
        public Pos.Shared.Settings Settings => (Pos.Shared.Settings)Db.Settings;

        public bool IsReusable => false;

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            // A fresh instance of the concrete type per request means instance state is never
            // shared between requests. The type needs a parameterless constructor, and whatever it
            // passes as isForAdmin decides the check below.
            var handler = (ApiBase)Activator.CreateInstance(GetType());
            handler.Db = Db;
            return handler;
        }

        public void ProcessRequest(HttpContext context)
        {
            // Only admin handlers check the session; the others run for anyone.
            if (_isForAdmin && SessionVariable.CurrentEmployee == null)
            {
                context.Response.StatusCode = 401;
                context.Response.Write("Not signed in");
                return;
            }
            _PreProcessRequest(context);
        }

        protected abstract void _PreProcessRequest(HttpContext context);
    }
}
