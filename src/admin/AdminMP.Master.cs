/*
 * Master page for the admin pages. During init it can restart the app and can log in an employee
 * from an encrypted query-string password. It also cache-busts the stylesheet and registers client
 * scripts and variables that show or hide parts of the page based on settings and permissions. In
 * pre-render it sets a default title, shows links by login and permission, warns when the settings
 * version differs from the latest patch, and then runs the translation pass over the page.
 * LoginFromPassword is static, so other code can log an employee in from the same encrypted token.
 */
using Oblelor;
using Oblelor.Security;
using Pos.Shared;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using WebSite;

namespace WebSite.Admin
{
    public partial class AdminMP : MasterPage
    {
        public const string QueryStringPassword = "pass";
        public const string QueryStringUrl = "url";

        /// <summary>
        /// Cache-busting query suffix built from the admin script's last write time. "hhmmss" uses
        /// a 12-hour clock, so a write at 14:05:09 gives "?v=020509".
        /// </summary>
        public string JsVersion
        {
            get
            {
                return "?v=" + System.IO.File.GetLastWriteTime(Server.MapPath("/admin/js/admin.js")).ToString("hhmmss");
            }
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            Trace.Write("MP Page Init begin");

            if (Request.QueryString["restart"] == "true")
            {
                // Only administrators can trigger the restart, because the permission check runs
                // before the app domain is unloaded.
                SessionVariable.EnsurePermission(Permission.Administrator);

                HttpRuntime.UnloadAppDomain();
                UserMessage.AddMessage(MsgCategory.Error, "La platform Oblelor a redémarré!");
            }

            string strPass = Request.QueryString[QueryStringPassword];
            // A non-blank "pass" value logs in the matching employee before the rest of init runs,
            // so the Payment permission check below already sees that employee.
            if (!string.IsNullOrWhiteSpace(strPass))
            {
                LoginFromPassword(strPass);
            }

            if (lnkInstall != null)
            {
                lnkInstall.HRef = Global.DownloadOblelorUrl;
            }

            if (linkCSS != null)
            {
                try
                {
                    // Appends the stylesheet's last write time, in the same format as JsVersion,
                    // to its URL. If MapPath or the file lookup throws, the error is logged and
                    // Href stays unchanged.
                    linkCSS.Href = linkCSS.Href + "?v=" + System.IO.File.GetLastWriteTime(Server.MapPath(linkCSS.Href)).ToString("hhmmss");
                    linkCSS.EnableViewState = false;
                    linkCSS.ClientIDMode = ClientIDMode.Static;
                }
                catch (Exception ex)
                {
                    ExceptionLog.Log("error linkCSS", ex);
                }
            }
            // An exception in this block skips the remaining registrations in it without being
            // logged, and init carries on.
            try
            {
                if (Settings.Current.DisableWebSite)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "DisableWebSite", "$('.web').hide();", true);
                }

                if (!DatabaseInterface.IsMultipleStore)
                {
                    // Single-store setups hide every element with class multi-store. The
                    // _multistore variable is registered only when there are multiple stores.
                    ScriptManager.RegisterStartupScript(this, GetType(), "IsMultipleStore", "$('.multi-store').hide();", true);
                }
                else
                {
                    UtilWeb.RegisterJavascriptVariable(this, "_multistore", DatabaseInterface.IsMultipleStore);
                }

                UtilWeb.RegisterJavascriptVariable(this, "_bilingual", Settings.Current.Bilingual);
                // _bilingual is always registered. Bilingual mode adds the bilingual class to the
                // body; otherwise every element with class english is hidden.
                if (Settings.Current.Bilingual)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "Bilingual", "document.getElementsByTagName('body')[0].classList.add('bilingual');", true);
                }
                else
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "Bilingual", "$('.english').hide();", true);
                }

                UtilWeb.RegisterJavascriptVariable(this, "_stores", DatabaseInterface.StoresWithAccess);
                // Registered as a client script block rather than a startup script, so
                // WebSocketUrl is defined before the startup scripts run.
                ScriptManager.RegisterClientScriptBlock(this, GetType(), "WebSocketUrl", "var WebSocketUrl = '" + Settings.Current.WebSocketUrl + "';", true);
            }
            catch (Exception) { }
            // Users with the Payment permission get an "interne" badge on the label of each
            // element marked internal, and then the internal class is removed from those elements.
            if (SessionVariable.HasPermission(Permission.Payment))
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "Authentication", @"
$(function() {
$('.internal .lbl').append('<span class=""badge badge-info"" title=""Cette configuration n\'est pas visible par le client"">interne</span>');
$('.internal').removeClass('internal');
});", true);
            }
            Trace.Write("MP Page Init end");
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            Trace.Write("MP Page pre-render begin");
            // Content pages that set their own title keep it; only a blank title gets the default.
            if (string.IsNullOrWhiteSpace(Page.Title))
            {
                Page.Title = "Administration " + Settings.Current.Name;
            }

            if (actions != null)
            {
                // The actions block is shown only when an employee is logged in.
                actions.Visible = SessionVariable.CurrentEmployee != null;
            }

            if (lnkInvoices != null && SessionVariable.HasPermission(Permission.InvoicesView))
            {
                lnkInvoices.Visible = true;
                lnkInvoices.EnableViewState = false;
                // Appends the authentication setting to the link's href. View state is turned off
                // first, so the appended value is not carried into the next postback.
                lnkInvoices.HRef += Settings.Current.Authentication;
            }

            // Any difference from the latest patch version, higher or lower, adds this message on
            // every request.
            if (Settings.Current.Version != Patch.LatestVersion) UserMessage.AddMessage(MsgCategory.Info, "Mise à jour administrative nécessaire, contactez Oblelor");

            if (SessionVariable.HasPermission(Permission.InvoicesView) && !SessionVariable.HasPermission(Permission.Payment))
            {
                // Invoice viewers without Payment receive the company GUID and the invoice server
                // address as client variables. Guid.Parse throws if Authentication is not a GUID,
                // and ToString outputs the lowercase hyphenated form.
                UtilWeb.RegisterJavascriptVariable(this, "_guidCompany", System.Guid.Parse(Settings.Current.Authentication).ToString());
                UtilWeb.RegisterJavascriptVariable(this, "_serverOblelor", "https://facture.oblelor.com");
            }

            Trace.Write("MP Page pre-render Translation.Render");
            Translation.Render(Page);
            Trace.Write("MP Page pre-render end");
        }

        /// <summary>
        /// Logs in the employee whose stored encrypted password equals the decrypted token. It
        /// returns false only when the token comes back "EXPIRED". An unknown password still
        /// returns true and leaves the session untouched, and a token for the employee already
        /// logged in changes nothing.
        /// </summary>
        public static bool LoginFromPassword(string strPass)
        {
            string employeePass = Encryption.DecryptWithDate(strPass);
            if (employeePass == "EXPIRED")
            {
                return false;
            }
            foreach (var employee in Oblelor.GlobalDb.DefaultNotNull.Employees.Find())
            {
                if (employee.PasswordEncrypted == employeePass)
                {
                    if (SessionVariable.CurrentEmployee == employee)
                    {
                        break;
                    }

                    // The session is cleared before the new employee is stored, so no state from
                    // the previous user remains. The auth cookie is non-persistent.
                    HttpContext.Current.Session.Clear();
                    SessionVariable.CurrentEmployee = employee;
                    FormsAuthentication.SetAuthCookie(employee.Username, false);

                    UserMessage.ClearMessage();
                    break;
                }
            }
            return true;
        }
    }
}
