namespace Oblelor.Modules.Favicon
{
    public class FaviconModule
    {
        public FaviconModule(IDatabase db) { }
        public FaviconSetting FaviconSetting { get; }
        public void SetFavicon(System.Drawing.Bitmap image) { }
    }
}
