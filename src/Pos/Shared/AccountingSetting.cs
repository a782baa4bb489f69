using Newtonsoft.Json;

namespace Pos.Shared
{
    /// <summary>The accounting export (private setting AccountingSetting, in JSON).</summary>
    public class AccountingSetting
    {
        public static AccountingSetting Current => JsonConvert.DeserializeObject<AccountingSetting>(Settings.Current.GetPrivate("AccountingSetting") ?? "{}");

        public AccountingPlatform Platform { get; set; }
    }
}
