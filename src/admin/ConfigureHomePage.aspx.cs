/*
 * Hands the home page configuration to the page script. The stored HomePageSettings JSON is
 * deserialized into HomePageSetting and registered only when not blank. The full-width banner flag
 * and the raw _homepageBanners setting, or null, are always registered.
 */
using Pos.Shared;
using System;
using System.Web.UI;
using WebSite.Admin;
using WebSite.Models;

namespace WebSite.Admin
{
    public class ConfigureHomePage : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            var setting = Settings.Current.HomePageSettings;
            if(!string.IsNullOrWhiteSpace(setting))
            {
                UtilWeb.RegisterJavascriptVariable(this, "homepageSettings", Newtonsoft.Json.JsonConvert.DeserializeObject<HomePageSetting>(setting));
            }
            UtilWeb.RegisterJavascriptVariable(this, "_BannerFullWidthTag", Settings.Current.BannerFullWidth);
            UtilWeb.RegisterJavascriptVariable(this, "_homepageBanners", Settings.Current.Get("_homepageBanners", null));
        }
    }
}
