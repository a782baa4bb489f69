using System.Text.RegularExpressions;
using System.Web;

namespace Pos.Shared
{
    /// <summary>A video of a product: its address on YouTube (or any page to embed).</summary>
    public class Video
    {
        private static readonly Regex YouTubeId = new Regex(@"(?:youtu\.be/|youtube\.com/(?:watch\?(?:.*&)?v=|embed/|shorts/))([\w-]{11})", RegexOptions.IgnoreCase);

        public string Url { get; set; }

        private string YouTubeKey
        {
            get
            {
                var match = YouTubeId.Match(Url ?? "");
                return match.Success ? match.Groups[1].Value : null;
            }
        }

        /// <summary>The picture YouTube gives for the video; null for another site.</summary>
        public string GetThumbmailUrl()
        {
            var key = YouTubeKey;
            return key == null ? null : $"https://img.youtube.com/vi/{key}/0.jpg";
        }

        /// <summary>The player of the video.</summary>
        public string ToHtml()
        {
            var key = YouTubeKey;
            var src = key == null ? Url : $"https://www.youtube.com/embed/{key}";
            return $"<div class=\"product-video\"><iframe src=\"{HttpUtility.HtmlAttributeEncode(src)}\" frameborder=\"0\" allowfullscreen></iframe></div>";
        }
    }
}
