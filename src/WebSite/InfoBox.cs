using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Pos.Shared;

namespace WebSite
{
    /// <summary>
    /// A box of the home page: an image and two titles linking to a page, in one language. The boxes
    /// of set 1 and set 2 are kept in the private settings _InfoBoxes and _InfoBoxes2 (a JSON list).
    /// </summary>
    public class InfoBox
    {
        public int Id { get; set; }
        public string Lang { get; set; }
        public string Title1 { get; set; }
        public string Title2 { get; set; }
        public string UrlNavigation { get; set; }
        public string UrlImage { get; set; }
        public int DisplayOrder { get; set; }

        private static string SettingKey(int boxesType) => boxesType == 1 ? "_InfoBoxes" : "_InfoBoxes" + boxesType;

        /// <summary>The boxes of the set, in their display order.</summary>
        public static List<InfoBox> LoadFromSettings(int boxesType) =>
            (JsonConvert.DeserializeObject<List<InfoBox>>(Settings.Current.Get(SettingKey(boxesType)) ?? "[]") ?? new List<InfoBox>())
            .OrderBy(b => b.DisplayOrder).ToList();

        public static void SaveToSettings(List<InfoBox> boxes, int boxesType) =>
            Settings.Current.Update(SettingKey(boxesType), JsonConvert.SerializeObject(boxes));

        public string RenderHtml() =>
            $"<div class=\"col-6 col-sm-4 box-nb-{Id}\"><a href=\"{HttpUtility.HtmlAttributeEncode(UrlNavigation)}\"><img src=\"{HttpUtility.HtmlAttributeEncode(UrlImage)}\" alt=\"{HttpUtility.HtmlAttributeEncode(Title1)}\"></a>" +
            $"<a class=t1 href=\"{HttpUtility.HtmlAttributeEncode(UrlNavigation)}\">{HttpUtility.HtmlEncode(Title1)}</a><span class=t2>{HttpUtility.HtmlEncode(Title2)}</span></div>";

        /// <summary>The boxes of the set in the current language, in a row when includeContainer.</summary>
        public static string RenderSet(int boxesType, bool includeContainer)
        {
            var html = new StringBuilder();
            foreach (var box in LoadFromSettings(boxesType).Where(b => b.Lang == Translation.Lang))
            {
                html.Append(box.RenderHtml());
            }
            return includeContainer ? "<div class=\"row info-boxes\">" + html + "</div>" : html.ToString();
        }
    }
}
