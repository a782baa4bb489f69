/*
 * Admin page that serializes the Probance settings, built from the site settings, into compact
 * client script as _probanceSettings.
 */
using System;

namespace WebSite.Admin.config
{
    public class ProbanceConfigPage : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Pos.Shared.UtilWeb.RegisterJsCompact(this, "_probanceSettings", new Oblelor.Modules.Probance.ProbanceSettings(Settings));
        }
    }
}
