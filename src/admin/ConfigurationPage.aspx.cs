/*
 * Loads the settings editor under the settings permission. An id query is redirected to the config
 * page anchored at that id. Settings, groups and a translation are handed to the script, with
 * caching disabled.
 */
using Pos.Shared;
using System;
using WebSite.Admin;

namespace WebSite.Admin
{
    public class ConfigurationPage : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.ALLOW_SETTINGS);
            
            var id = Request.QueryString["id"];
			if (!string.IsNullOrWhiteSpace(id))
			{
                Response.Redirect("/admin/config/#" + id);
            }

            UtilWeb.RegisterJavascriptVariable(this.Page, "_settings", Settings.Current.AllSettings);
			UtilWeb.RegisterJavascriptVariable(this.Page, "_groups", Db.Groups.Find());
            Translation.AddToPage(this.Page, "VariableGeneric1");
			Response.Headers["Cache-Control"] = "no-cache, no-store, must-revalidate";
		}

        /// <summary>
        /// Cache-busting suffix from the script's last write time in 12-hour hhmmss, so a write at
        /// 14:05:09 gives "?v=020509".
        /// </summary>
        public string JsVersion => "?v=" + System.IO.File.GetLastWriteTime(Server.MapPath("/admin/configuration.js")).ToString("hhmmss");
        
    }
}
