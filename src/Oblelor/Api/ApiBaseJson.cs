using System;
using System.Web;
using Newtonsoft.Json;

namespace Oblelor.Api
{
    /// <summary>A handler that answers the object _ProcessRequest returns, in JSON; an error answers 500 with its message.</summary>
    public abstract class ApiBaseJson : ApiBase
    {
        protected ApiBaseJson(bool isForAdmin = false) : base(isForAdmin)
        {
        }

        public abstract object _ProcessRequest(HttpContext context);

        /// <summary>The answer leaves out the members that hold their type's default value (0, false).</summary>
        protected virtual bool JsonIgnoreDefaultValue => false;

        protected override void _PreProcessRequest(HttpContext context)
        {
            object result;
            try
            {
                result = _ProcessRequest(context);
            }
            catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
            {
                ExceptionLog.Log(HandlerPath, ex);
                context.Response.StatusCode = 500;
                result = new { Error = ex.Message };
            }
            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(result, new JsonSerializerSettings { DefaultValueHandling = JsonIgnoreDefaultValue ? DefaultValueHandling.Ignore : DefaultValueHandling.Include }));
        }
    }
}
