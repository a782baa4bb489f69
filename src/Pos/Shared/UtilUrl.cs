using System;
using System.Linq;
using System.Web;

namespace Pos.Shared
{
    public static class UtilUrl
    {
        /// <summary>The address with the request's scheme and host before it; null for none.</summary>
        public static string ToAbsoluteUrl(string url) =>
            string.IsNullOrEmpty(url) || HttpContext.Current == null ? url : new Uri(HttpContext.Current.Request.Url, url).ToString();

        /// <summary>The URL without that parameter of its query; "/" when there is no URL.</summary>
        public static string RemoveQueryString(string url, string key)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return "/";
            }
            var parts = url.Split(new[] { '?' }, 2);
            if (parts.Length == 1)
            {
                return url;
            }
            var kept = parts[1].Split('&').Where(p => !p.Split('=')[0].Equals(key, StringComparison.OrdinalIgnoreCase)).ToList();
            return kept.Count == 0 ? parts[0] : parts[0] + "?" + string.Join("&", kept);
        }

        public static string RemoveQueryString(Uri url, string key) => RemoveQueryString(url.PathAndQuery, key);

        /// <summary>The URL with the parameter set in its query (in place of the value it had), its value URL-encoded unless encode is false.</summary>
        public static string AppendQueryString(Uri url, string key, string value, bool encode = true) => AppendQueryString(url.PathAndQuery, key, value, encode);

        public static string AppendQueryString(string url, string key, string value, bool encode = true)
        {
            var text = RemoveQueryString(url, key);
            return text + (text.Contains("?") ? "&" : "?") + key + "=" + (encode ? HttpUtility.UrlEncode(value) : value);
        }
    }
}
