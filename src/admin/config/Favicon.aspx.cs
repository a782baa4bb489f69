/*
 * Administers the favicon. The page exposes the current favicon setting to client script, and two
 * API endpoints change it: one disables the favicon and one stores an uploaded image. Both
 * endpoints return the resulting setting so the client can refresh its state.
 */
using System;
using Pos.Shared;
using Pos.Resources;
using Oblelor;
using WebSite;
using Oblelor.Api;
using Oblelor.Modules.Favicon;

namespace WebSite.Admin.config
{
    public class Favicon : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.Settings);

            UtilWeb.RegisterJsCompact(this, "_faviconSetting", new FaviconSetting(Settings));
            Pos.Shared.Translation.AddMultipleToPage(this, "Remove");
        }
    }

    public class ApiFaviconRemove : ApiObject<Nothing, FaviconSetting>
    {
        public ApiFaviconRemove() : base("/admin/favicon/remove")
        {
        }

        public override FaviconSetting Process(Nothing input)
        {
            // Removal only switches IsEnable off before saving; this handler touches no image.
            var setting = new FaviconSetting(Settings);
            setting.IsEnable = false;
            setting.Save();
            return setting;
        }
    }

    public class ApiFaviconUpload : ApiBaseFileUpload<Nothing, FaviconSetting>
    {
        public ApiFaviconUpload() : base("/admin/favicon/upload")
        {
        }

        public override FaviconSetting Process(Nothing nothing, System.IO.Stream file, string filename, int length) 
        {
            // The uploaded stream is decoded as a bitmap first, so a stream that is not a readable
            // image makes the Bitmap constructor throw before the module is ever called.
            var image = new System.Drawing.Bitmap(file);

            var faviconModule = new FaviconModule(Db);
            faviconModule.SetFavicon(image);

            return faviconModule.FaviconSetting;
        }
    }
}
