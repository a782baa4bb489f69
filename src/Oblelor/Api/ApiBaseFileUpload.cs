/*
 * Reads a multipart request: the JSON in form field data becomes the input, and the first file
 * goes to the subclass's four-argument Process.
 */
using System.IO;
using System.Web;
using Newtonsoft.Json;

namespace Oblelor.Api
{
    /// <summary>An API that takes one uploaded file, with its input in JSON in the form field "data".</summary>
    public abstract class ApiBaseFileUpload<TInput, TOutput> : ApiObject<TInput, TOutput> where TInput : new()
    {
        protected ApiBaseFileUpload(string path) : base(path)
        {
        }

        /// <summary>
        /// Called when no file came, so such a request ends with this exception.
        /// </summary>
        public override TOutput Process(TInput input) => throw new InvalidDataException("A file is required");

        public abstract TOutput Process(TInput input, Stream file, string filename, int length);

        public override object _ProcessRequest(HttpContext context)
        {
            var data = context.Request.Form["data"];
            // A missing or blank data field gives a default TInput.
            var input = string.IsNullOrWhiteSpace(data) ? new TInput() : JsonConvert.DeserializeObject<TInput>(data);
            // Only the first file is used, and any others are ignored.
            if (context.Request.Files.Count == 0)
            {
                return Process(input);
            }
            var file = context.Request.Files[0];
            return Process(input, file.InputStream, file.FileName, file.ContentLength);
        }
    }
}
