using System.Collections.Generic;
using Newtonsoft.Json;
using WebSite;

namespace Pos.Shared
{
    /// <summary>
    /// Texts that take the place of the dictionary's (App_Data\Texts.json), by key, in a private setting:
    /// the shop's own (_CustomTextsServer), Oblelor's (_CustomTextsOblelor) or the keys added by Probance (_CustomTextsProbance).
    /// </summary>
    public class CustomTexts
    {
        private string _key;

        public Dictionary<string, Bilingual> Entries { get; set; } = new Dictionary<string, Bilingual>();

        private static string Key(bool thisServer, bool probance) =>
            probance ? "_CustomTextsProbance" : thisServer ? "_CustomTextsServer" : "_CustomTextsOblelor";

        public static CustomTexts LoadFromSetting(bool thisServer = false, bool probance = false)
        {
            var key = Key(thisServer, probance);
            var entries = JsonConvert.DeserializeObject<Dictionary<string, Bilingual>>(Settings.Current.Get(key) ?? "{}");
            return new CustomTexts { _key = key, Entries = entries ?? new Dictionary<string, Bilingual>() };
        }

        /// <summary>The key's custom text; empty when it has none.</summary>
        public Bilingual Get(string code) => Entries.TryGetValue(code, out var text) && text != null ? text : new Bilingual();

        public void Add(string code, Bilingual text) => Entries[code] = text;

        public void Remove(string code) => Entries.Remove(code);

        public void SaveToSetting()
        {
            Settings.Current.Update(_key, JsonConvert.SerializeObject(Entries));
            Translation.FlushCache();
        }
    }
}
