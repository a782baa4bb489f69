using Newtonsoft.Json;
using Pos.Shared;

namespace WebSite
{
    /// <summary>A text in French and English.</summary>
    public class Bilingual
    {
        public Bilingual()
        {
        }

        public Bilingual(string fr, string en)
        {
            Fr = fr;
            En = en;
        }

        public string Fr { get; set; }
        public string En { get; set; }

        public string this[string lang] => lang == "en" ? En : Fr;

        /// <summary>Sets the text of that language ("en", else French); returns this text.</summary>
        public Bilingual Set(string lang, string text)
        {
            if (lang == "en") En = text; else Fr = text;
            return this;
        }

        /// <summary>The text in the current language.</summary>
        [JsonIgnore]
        public string Text => this[Translation.Lang];

        [JsonIgnore]
        public bool IsEmpty => string.IsNullOrWhiteSpace(Fr) && string.IsNullOrWhiteSpace(En);

        /// <summary>The text stored in JSON ({"Fr":..,"En":..}); an empty one for none.</summary>
        public static Bilingual FromJson(string json) =>
            string.IsNullOrWhiteSpace(json) ? new Bilingual() : JsonConvert.DeserializeObject<Bilingual>(json) ?? new Bilingual();

        public override string ToString() => Text;
    }
}
