/*
 * Extension helpers that read settings: GetFullUrl makes a relative address absolute, and GetAsInt
 * reads a setting as a number.
 */
using System.Web;

namespace Oblelor
{
    public static class SettingsExt
    {
        /// <summary>The address with the site's own (setting WebSite, else the request's scheme and host) before it.</summary>
        public static string GetFullUrl(this ISettings settings, string url)
        {
            if (string.IsNullOrEmpty(url) || url.StartsWith("http://") || url.StartsWith("https://") || url.StartsWith("//"))
            {
                return url;
            }
            var site = settings.Get("WebSite");
            if (string.IsNullOrWhiteSpace(site))
            {
                site = HttpContext.Current?.Request.Url.GetLeftPart(System.UriPartial.Authority) ?? "";
            }
            // Slashes are trimmed at the join so exactly one separates the parts: site "X/" and
            // "/a" give "X/a". With no setting and no request the result is "/a".
            return site.TrimEnd('/') + "/" + url.TrimStart('/');
        }

        public static int GetAsInt(this ISettings settings, string key) => Pos.Shared.Util.StrToInt(settings.Get(key), 0);
    }
}
