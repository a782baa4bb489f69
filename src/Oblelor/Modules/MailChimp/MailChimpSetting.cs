using System.Linq;

namespace Oblelor.Modules.MailChimp
{
    /// <summary>The shop's MailChimp account: its API key (private setting _MailChimpApiKey) and the list its customers go to.</summary>
    public class MailChimpSetting
    {
        private readonly SettingsBase _settings;

        public MailChimpSetting(SettingsBase settings)
        {
            _settings = settings;
        }

        public string MailChimpApiKey
        {
            get => _settings.GetPrivate("MailChimpApiKey");
            set => _settings.Update("_MailChimpApiKey", value?.Trim());
        }

        public string MailChimpList
        {
            get => _settings.Get("MailChimpList");
            set => _settings.Update("MailChimpList", value);
        }

        public bool IsMailChimpEnabled => !string.IsNullOrWhiteSpace(MailChimpApiKey);

        /// <summary>The API's address: the private setting _MailChimpUrl, else that of the key's data centre (the key ends with "-us12").</summary>
        public string ApiUrl => _settings.GetPrivate("MailChimpUrl") ?? $"https://{MailChimpApiKey?.Split('-').Last()}.api.mailchimp.com/3.0/";
    }
}
