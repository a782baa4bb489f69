/*
 * Fetches the page once, pulls every input, select and textarea tag from its HTML by regex, and
 * posts back its hidden fields' values, the given values under the names matched from their IDs,
 * and the button's name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;

namespace WebSite.Tests
{
    /// <summary>Fills and posts a Web Forms page as a browser does: its hidden fields, the fields given by ID, the button clicked.</summary>
    public static class WebForm
    {
        private static string Attribute(string tag, string name)
        {
            // Only double-quoted values preceded by whitespace match; other forms give null.
            var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        public static HttpResponseMessage Post(HttpClient client, string path, Dictionary<string, string> fieldsById, string buttonId)
        {
            var html = client.GetStringAsync(path).Result;
            var inputs = Regex.Matches(html, "<(input|select|textarea)[^>]*>").Cast<Match>().Select(m => m.Value).ToList();
            // Matches the exact name or one ending in "$" plus the ID; First throws when nothing
            // matches.
            string NameOf(string id) => inputs.Select(t => Attribute(t, "name")).First(n => n != null && (n == id || n.EndsWith("$" + id)));
            // A hidden field without a value attribute is posted as an empty string.
            var values = inputs.Where(t => Attribute(t, "type") == "hidden").Select(t => new KeyValuePair<string, string>(Attribute(t, "name"), Attribute(t, "value") ?? "")).ToList();
            values.AddRange(fieldsById.Select(f => new KeyValuePair<string, string>(NameOf(f.Key), f.Value)));
            values.Add(new KeyValuePair<string, string>(NameOf(buttonId), "ok"));
            return client.PostAsync(path, new FormUrlEncodedContent(values)).Result;
        }
    }
}
