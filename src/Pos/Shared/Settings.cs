using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblelor;

namespace Pos.Shared
{
    /// <summary>The site's settings (table settings).</summary>
    public class Settings : SettingsBase
    {
        private static Settings _current;

        public static Settings Current => _current ?? (_current = new Settings());

        private PortfolioSettings _modulePortfolioSettings;

        public int Version => GetInt("Version");

        /// <summary>The company's name.</summary>
        public string Name => Get("Name");

        /// <summary>The shop is in French and English.</summary>
        public bool Bilingual => GetBool("Bilingual");

        public string LangDefault => Get("LangDefault") ?? "fr";

        /// <summary>The company's key with its invoicing service.</summary>
        public string Authentication => Get("Authentication");

        /// <summary>Where the admin pages' scripts reach the communication server.</summary>
        public string WebSocketUrl => Get("WebSocketUrl") ?? $"ws://127.0.0.1:{CommunicationServer.Current.Port}{CommunicationServer.Path}";

        public PortfolioSettings ModulePortfolioSettings =>
            _modulePortfolioSettings ?? (_modulePortfolioSettings = JsonConvert.DeserializeObject<PortfolioSettings>(Get("_ModulePortfolioSettings") ?? "{}"));

        /// <summary>The links of the admin links page: a JSON list of {Text, Url}.</summary>
        public JArray Links => JArray.Parse(Get("Links") ?? "[]");

        public bool CanCreateAccount => GetBool("CanCreateAccount");

        /// <summary>The checkout asks how the customer heard of the shop, among Referrals.</summary>
        public bool EnableReferrals => GetBool("EnableReferrals");

        /// <summary>The answers offered, separated by "|".</summary>
        public string Referrals => Get("Referrals");

        /// <summary>Codes of the countries the shop ships to (setting ShippingCountries, separated by ","); Canada when none.</summary>
        public List<string> ShippingCountries => (Get("ShippingCountries") ?? "CA").Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToList();

        /// <summary>The customer picks the store of the order.</summary>
        public bool PickStoreEnable => GetBool("PickStoreEnable");

        /// <summary>The Google Analytics measurement id (setting GoogleAnalytics).</summary>
        public bool IsGoogleConfigured => !string.IsNullOrWhiteSpace(Get("GoogleAnalytics"));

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
