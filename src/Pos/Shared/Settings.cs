using Oblelor;

namespace Pos.Shared
{
    /// <summary>The site's settings (table settings).</summary>
    public class Settings : SettingsBase
    {
        private static Settings _current;

        public static Settings Current => _current ?? (_current = new Settings());

        public int Version => GetInt("Version");

        public string WebSite => Get("WebSite");

        /// <summary>The site shows its temporary home page (homepage.aspx) instead of the shop.</summary>
        public bool TmpPage => GetBool("TmpPage");

        /// <summary>The shop lives on another site: the home page redirects there.</summary>
        public string UrlExternal => Get("UrlExternal");

        public bool DisableWebSite => GetBool("DisableWebSite");

        public string FacebookPixel => Get("FacebookPixel");

        public bool RefDisplayWelcome => GetBool("RefDisplayWelcome");

        /// <summary>Address the site's e-mails come from.</summary>
        public string Email => Get("Email");

        public SmtpSetting Smtp => Newtonsoft.Json.JsonConvert.DeserializeObject<SmtpSetting>(GetPrivate("Smtp") ?? "{}");

        public int IdStickerDefault => GetInt("IdStickerDefault");

        public int IdStoreDefault
        {
            get => GetInt("DefaultStore");
            set => Values["DefaultStore"] = value.ToString();
        }
    }
}
