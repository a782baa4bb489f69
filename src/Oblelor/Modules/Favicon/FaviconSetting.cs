using Newtonsoft.Json;
using Pos.Shared;

namespace Oblelor.Modules.Favicon
{
    /// <summary>The site's icon (private setting _Favicon, in JSON): shown or not, and the version of its files, so that browsers load a new one.</summary>
    public class FaviconSetting
    {
        private const string Key = "_Favicon";
        private readonly Settings _settings;

        public bool IsEnable { get; set; }
        public long Version { get; set; }

        public FaviconSetting(Settings settings)
        {
            _settings = settings;
            JsonConvert.PopulateObject(settings.Get(Key) ?? "{}", this);
        }

        public void Save() => _settings.Update(Key, JsonConvert.SerializeObject(this));
    }
}
