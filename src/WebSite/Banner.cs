using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Pos.Shared;

namespace WebSite
{
    /// <summary>A banner of the home page: an image or a video, with a link. The banners are kept in order in the private setting _Banners (a JSON list).</summary>
    public class Banner
    {
        private const string SettingKey = "_Banners";

        public Guid Id { get; set; }
        public string Url { get; set; }
        public Bilingual Title { get; set; } = new Bilingual();
        public bool IsOpenNewTab { get; set; }
        public string ImageUrl { get; set; }
        /// <summary>False for a video.</summary>
        public bool IsImage { get; set; }

        public static List<Banner> Load() => JsonConvert.DeserializeObject<List<Banner>>(Settings.Current.Get(SettingKey) ?? "[]") ?? new List<Banner>();

        public static void Save(List<Banner> banners) => Settings.Current.Update(SettingKey, JsonConvert.SerializeObject(banners));

        public string RenderSingle()
        {
            var title = HttpUtility.HtmlAttributeEncode(Title?.Text);
            var media = IsImage
                ? $"<img src=\"{HttpUtility.HtmlAttributeEncode(ImageUrl)}\" alt=\"{title}\" title=\"{title}\">"
                : $"<video src=\"{HttpUtility.HtmlAttributeEncode(ImageUrl)}\" title=\"{title}\" autoplay muted loop playsinline></video>";
            if (string.IsNullOrWhiteSpace(Url))
            {
                return media;
            }
            return $"<a href=\"{HttpUtility.HtmlAttributeEncode(Url)}\"{(IsOpenNewTab ? " target=\"_blank\"" : "")}>{media}</a>";
        }

        /// <summary>All the banners, in their order.</summary>
        public static string Render() =>
            "<div class=\"banners\">" + string.Concat(Load().Select(b => "<div class=\"banner\">" + b.RenderSingle() + "</div>")) + "</div>";
    }
}
