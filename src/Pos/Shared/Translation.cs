using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using Newtonsoft.Json;

namespace Pos.Shared
{
    /// <summary>The site's texts in French and English (App_Data\Texts.json), in the language of the request.</summary>
    public class Translation
    {
        private Translation()
        {
        }

        /// <summary>The texts, as an object for the pages that read their entries.</summary>
        public static Translation Current { get; } = new Translation();

        /// <summary>The key's text in both languages; empty when the key has none.</summary>
        public WebSite.Bilingual GetEntry(string key) =>
            Texts.TryGetValue(key, out var byLang) ? new WebSite.Bilingual(byLang.GetValueOrDefault("fr"), byLang.GetValueOrDefault("en")) : new WebSite.Bilingual();

        private static Dictionary<string, Dictionary<string, string>> _texts;

        /// <summary>"fr" or "en", for the current request (set by Global.TrackLanguage).</summary>
        public static string Lang
        {
            get => HttpContext.Current?.Items["lang"] as string ?? "fr";
            set { if (HttpContext.Current != null) HttpContext.Current.Items["lang"] = value; }
        }

        public static bool IsFrench => Lang == "fr";

        /// <summary>The other language of the site.</summary>
        public static string LangInverted => Lang == "en" ? "fr" : "en";

        public static bool IsEnglish(string code) => string.Equals(code, "en", StringComparison.OrdinalIgnoreCase);

        /// <summary>The site has texts in that language: French or English.</summary>
        public static bool IsLangSupport(string code) => IsEnglish(code) || string.Equals(code, "fr", StringComparison.OrdinalIgnoreCase);

        private static Dictionary<string, Dictionary<string, string>> Texts
        {
            get
            {
                if (_texts == null)
                {
                    var file = Path.Combine(Util.LocalFolder, "Texts.json");
                    var texts = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
                    foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file)))
                    {
                        texts[pair.Key] = pair.Value;
                    }
                    // The custom texts take the place of the original, the shop's own over Oblelor's over Probance's.
                    foreach (var custom in new[] { CustomTexts.LoadFromSetting(true, true), CustomTexts.LoadFromSetting(), CustomTexts.LoadFromSetting(true) })
                    {
                        foreach (var entry in custom.Entries)
                        {
                            if (!texts.TryGetValue(entry.Key, out var byLang))
                            {
                                texts[entry.Key] = byLang = new Dictionary<string, string>();
                            }
                            if (!string.IsNullOrEmpty(entry.Value?.Fr)) byLang["fr"] = entry.Value.Fr;
                            if (!string.IsNullOrEmpty(entry.Value?.En)) byLang["en"] = entry.Value.En;
                        }
                    }
                    _texts = texts;
                }
                return _texts;
            }
        }

        /// <summary>Reads the texts again at their next use, with the custom texts saved since.</summary>
        public static void FlushCache() => _texts = null;

        /// <summary>The text of the key in the current language; the key itself when it has none.</summary>
        public static string GetText(string key)
        {
            return Texts.TryGetValue(key, out var byLang) && byLang.TryGetValue(Lang, out var text) ? text : key;
        }

        /// <summary>Where a text stands: alone (Info), or after other words (ToEnd: its first letter in lower case).</summary>
        public enum Format
        {
            Info,
            ToEnd,
        }

        public static string GetText(string key, Format format)
        {
            var text = GetText(key);
            return format == Format.ToEnd && text.Length > 0 ? char.ToLower(text[0]) + text.Substring(1) : text;
        }

        /// <summary>The text of the key in French (fr) or English; the key itself when it has none.</summary>
        public static string GetText(string key, bool fr) =>
            Texts.TryGetValue(key, out var byLang) && byLang.TryGetValue(fr ? "fr" : "en", out var text) ? text : key;

        /// <summary>The text of the key in French (fr) or English, for an editor (admin/Settings): empty when it has none.</summary>
        public string GetT(string key, bool fr) =>
            Texts.TryGetValue(key, out var byLang) && byLang.TryGetValue(fr ? "fr" : "en", out var text) ? text : "";

        /// <summary>The text of the key in the current language; the default value when it has none.</summary>
        public static string GetText(string key, string defaultValue) =>
            Texts.TryGetValue(key, out var byLang) && byLang.TryGetValue(Lang, out var text) ? text : defaultValue;

        /// <summary>Sends the text under the key to the page's scripts (see Render).</summary>
        public static void AddTextToPage(Page page, string key, string text)
        {
            var onPage = page.Items["texts"] as Dictionary<string, string> ?? new Dictionary<string, string>();
            onPage[key] = text;
            page.Items["texts"] = onPage;
        }

        /// <summary>Sends the text of the key to the page's scripts (see Render).</summary>
        public static void AddToPage(Page page, string key)
        {
            var onPage = page.Items["texts"] as Dictionary<string, string> ?? new Dictionary<string, string>();
            onPage[key] = GetText(key);
            page.Items["texts"] = onPage;
        }

        /// <summary>Sends the text of the key, its {0}, {1}... replaced by the values, to the page's scripts.</summary>
        public static void AddToPage(Page page, string key, params object[] values) => AddTextToPage(page, key, string.Format(GetText(key), values));

        public static void AddMultipleToPage(Page page, params string[] keys)
        {
            foreach (var key in keys)
            {
                AddToPage(page, key);
            }
        }

        /// <summary>The script that gives the page's texts to javascript, as _texts.</summary>
        public static string Render(Page page)
        {
            var onPage = page.Items["texts"] as Dictionary<string, string> ?? new Dictionary<string, string>();
            return "<script>var _texts = " + JsonConvert.SerializeObject(onPage) + ";</script>";
        }
    }
}
