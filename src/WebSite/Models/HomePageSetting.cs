using System.Collections.Generic;
using Newtonsoft.Json;

namespace WebSite.Models
{
    /// <summary>The home page: its title, description and modules (private setting _HomePageSettings, in JSON).</summary>
    public class HomePageSetting
    {
        public enum ModuleName
        {
            banner, boxes, boxes2, freeText, nouveaux, stars, promotions, liquidations, links, html, logo, video, youtube, codehtml, CommentVendre, CommentAcheter,
        }

        /// <summary>One part of the home page, shown in the order of the list when enabled.</summary>
        public class HomePagePageModule
        {
            /// <summary>A ModuleName.</summary>
            public string Name { get; set; }
            public bool Enable { get; set; }
            public Bilingual Title { get; set; } = new Bilingual();
            /// <summary>The module's own content: HTML, or a Bilingual in JSON.</summary>
            public string Data { get; set; }

            /// <summary>The title as a heading; none when the title is empty.</summary>
            [JsonIgnore]
            public string TitleHtml => string.IsNullOrWhiteSpace(Title?.Text) ? null : "<h2>" + Title.Text + "</h2>";
        }

        public Bilingual title { get; set; } = new Bilingual();
        public Bilingual description { get; set; } = new Bilingual();
        public List<HomePagePageModule> Modules { get; set; } = new List<HomePagePageModule>();
    }
}
