using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using WebSite;

namespace Pos.Shared
{
    /// <summary>The keys of the site's texts with their original text (App_Data\Texts.json), as the text editor lists them.</summary>
    public class TranslationDictionnary
    {
        public class Entry
        {
            public string Code;
            public string Module;
            public bool ForOblelor;
            public bool IsHtml;
            public bool IsMultiline;
            public bool CanBeEditByUser;
            public Bilingual Text;
            public Bilingual Description = new Bilingual();
        }

        public List<Entry> Entries { get; set; } = new List<Entry>();

        /// <summary>The original texts: a text holding HTML is edited as HTML, one with HTML or line breaks on several lines.</summary>
        public static TranslationDictionnary Load()
        {
            var texts = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(Path.Combine(Util.LocalFolder, "Texts.json")));
            return new TranslationDictionnary
            {
                Entries = texts.Select(t =>
                {
                    var text = new Bilingual(t.Value.GetValueOrDefault("fr"), t.Value.GetValueOrDefault("en"));
                    var isHtml = (text.Fr + text.En).Contains("<");
                    return new Entry { Code = t.Key, Text = text, IsHtml = isHtml, IsMultiline = isHtml || (text.Fr + text.En).Contains("\n"), CanBeEditByUser = true };
                }).ToList(),
            };
        }
    }
}
