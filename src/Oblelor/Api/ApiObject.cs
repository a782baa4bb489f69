using System.IO;
using System.Web;
using Newtonsoft.Json;

namespace Oblelor.Api
{
    /// <summary>An API at a path under /admin/ or elsewhere, that reads its input from the JSON body and answers in JSON.</summary>
    public abstract class ApiObject<TInput, TOutput> : ApiBaseJson where TInput : new()
    {
        private readonly string _path;

        protected ApiObject(string path) : base(path.TrimStart('/').StartsWith("admin/"))
        {
            _path = path;
        }

        public override string HandlerPath => _path;

        public abstract TOutput Process(TInput input);

        public override object _ProcessRequest(HttpContext context)
        {
            var body = new StreamReader(context.Request.InputStream).ReadToEnd();
            return Process(string.IsNullOrWhiteSpace(body) ? new TInput() : JsonConvert.DeserializeObject<TInput>(body));
        }
    }
}
