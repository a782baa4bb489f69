/*
 * Page that passes the SMTP settings and sender email from Settings.Current to client script, as
 * the _SMTP and _EmailFrom variables.
 */
using Pos.Shared;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite.Admin
{
    public partial class SettingsEmail : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

            UtilWeb.RegisterJavascriptVariable(this, "_SMTP", Pos.Shared.Settings.Current.Smtp);

            UtilWeb.RegisterJavascriptVariable(this, "_EmailFrom", Pos.Shared.Settings.Current.Email);
        }
    }
}
