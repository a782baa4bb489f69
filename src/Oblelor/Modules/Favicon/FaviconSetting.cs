namespace Oblelor.Modules.Favicon
{
    public class FaviconSetting
    {
        public FaviconSetting(Pos.Shared.Settings settings) { }
        public bool IsEnable { get; set; }
        public void Save() { }
    }
}
