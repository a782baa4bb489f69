using System.Web.UI;
using Newtonsoft.Json;

namespace Pos.Shared
{
    public static class UtilWeb
    {
        /// <summary>Adds the script file to the page, once.</summary>
        public static void AddJs(Page page, string url) =>
            page.ClientScript.RegisterClientScriptInclude(typeof(UtilWeb), url, url);

        /// <summary>The text of the HTML without its tags; decoded (&amp;amp; to &amp;) when decode is true.</summary>
        public static string StripHTML(string html, bool decode)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }
            var text = System.Text.RegularExpressions.Regex.Replace(html, "<[^>]*>", " ");
            text = System.Text.RegularExpressions.Regex.Replace(decode ? System.Web.HttpUtility.HtmlDecode(text) : text, @"\s+", " ");
            return text.Trim();
        }

        /// <summary>The number that follows the marker in the text ("Stock actuel: 12" after ":" gives 12); the default when there is none.</summary>
        public static decimal FindNumberAfter(string marker, string text, decimal defaultValue)
        {
            var pos = text == null ? -1 : text.IndexOf(marker, System.StringComparison.Ordinal);
            if (pos == -1)
            {
                return defaultValue;
            }
            var m = System.Text.RegularExpressions.Regex.Match(text.Substring(pos + marker.Length), @"^\s*(-?[0-9]+(?:[.,][0-9]+)?)");
            return m.Success ? Util.StrToDecimal(m.Groups[1].Value) : defaultValue;
        }

        /// <summary>Plain text as HTML: encoded, its line breaks as &lt;br&gt;.</summary>
        public static string TextToHtml(this string text) =>
            text == null ? null : System.Web.HttpUtility.HtmlEncode(text).Replace("\r\n", "<br>").Replace("\n", "<br>");

        /// <summary>The CSS class that hides an element that is not visible.</summary>
        public static string VisilityClass(bool visible) => visible ? "" : "hidden";

        /// <summary>The date as the pages show it, in the current culture: 5 mars 2025.</summary>
        public static string DateToString(System.DateTime date) => date.ToString("d MMMM yyyy");

        /// <summary>The date as the query of a report carries it: yyyy-MM-dd.</summary>
        public static string DateToStringAjax(System.DateTime date) => date.ToString("yyyy-MM-dd");

        /// <summary>The value of the key; 0 when the dictionary is null or lacks the key.</summary>
        public static decimal DictionnaryValue<TKey>(System.Collections.Generic.Dictionary<TKey, decimal> dictionary, TKey key) =>
            dictionary != null && dictionary.TryGetValue(key, out var value) ? value : 0;

        /// <summary>The total of the durations of the items.</summary>
        public static System.TimeSpan Sum<T>(System.Collections.Generic.IEnumerable<T> items, System.Func<T, System.TimeSpan> duration)
        {
            var total = System.TimeSpan.Zero;
            foreach (var item in items)
            {
                total += duration(item);
            }
            return total;
        }

        /// <summary>Declares a javascript variable holding the value in JSON, at the top of the page's form.</summary>
        public static void RegisterJavascriptVariable(this Control control, string name, object value)
        {
            var page = control as Page ?? control.Page;
            page.ClientScript.RegisterClientScriptBlock(typeof(UtilWeb), name, $"var {name} = {JsonConvert.SerializeObject(value)};", true);
        }

        /// <summary>Adds the style sheet to the page's head.</summary>
        public static void AddCss(Page page, string url) =>
            page.Header.Controls.Add(new System.Web.UI.HtmlControls.HtmlLink { Href = url, Attributes = { ["rel"] = "stylesheet" } });

        /// <summary>The script tag of the file beside the page, its address carrying the file's date so that browsers load a new version.</summary>
        public static string JsInclude(Page page, string file)
        {
            var url = System.Web.VirtualPathUtility.Combine(page.AppRelativeVirtualPath, file);
            var path = page.Server.MapPath(url);
            var version = System.IO.File.Exists(path) ? System.IO.File.GetLastWriteTimeUtc(path).Ticks : 0;
            return $"<script src=\"{System.Web.VirtualPathUtility.ToAbsolute(url)}?v={version}\"></script>";
        }

        /// <summary>Declares a javascript variable holding the value in JSON without its null and default members.</summary>
        public static void RegisterJsCompact(Page page, string name, object value) =>
            page.ClientScript.RegisterClientScriptBlock(typeof(UtilWeb), name, $"var {name} = {Util.SerializedJsonNoDefault(value)};", true);

        /// <summary>The text between the first start found and the end after it; null when either is missing.</summary>
        public static string FindBetween(string start, string end, string text)
        {
            var i = text?.IndexOf(start, System.StringComparison.Ordinal) ?? -1;
            var j = i < 0 ? -1 : text.IndexOf(end, i + start.Length, System.StringComparison.Ordinal);
            return j < 0 ? null : text.Substring(i + start.Length, j - i - start.Length);
        }

        /// <summary>The text with every oldValue (compared as told) replaced by newValue (removed when null).</summary>
        public static string Replace(string text, string oldValue, string newValue = null, System.StringComparison comparison = System.StringComparison.CurrentCultureIgnoreCase)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(oldValue))
            {
                return text;
            }
            var sb = new System.Text.StringBuilder();
            int from = 0, i;
            while ((i = text.IndexOf(oldValue, from, comparison)) >= 0)
            {
                sb.Append(text, from, i - from).Append(newValue);
                from = i + oldValue.Length;
            }
            return sb.Append(text, from, text.Length - from).ToString();
        }

        /// <summary>The text with its runs of spaces made one and no space, dash or comma at either end.</summary>
        public static string CleanText(string text) =>
            text == null ? null : System.Text.RegularExpressions.Regex.Replace(text, "\\s+", " ").Trim(' ', '-', ',');
    }
}
