/*
 * Signs admin users in, either from a password passed in the query string or from the form, and
 * signs them out on request. A successful sign-in sets the session and the forms-authentication
 * cookie, then redirects to ReturnUrl only when IsOnThisSite accepts it, and otherwise to the
 * admin home.
 */
using Oblelor;
using Pos.Shared;
using System;
using System.Linq;
using System.Web.Security;

namespace WebSite.Admin
{
    public class PageLogin : PublicPage
    {
        protected System.Web.UI.WebControls.TextBox txtPassword;
        protected System.Web.UI.WebControls.Button cmdConnect;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Logout is honored only on the first request, not on postbacks.
                if (string.Equals(Request.QueryString["action"], "Logout", StringComparison.CurrentCultureIgnoreCase))
                {
                    SessionVariable.LogOut();
                    FormsAuthentication.SignOut();
                }
            }

            string pass = Request.QueryString["pass"];
            string url = Request.QueryString["ReturnUrl"];
            // A query-string pass is tried on every load. On success, pass is stripped from the
            // target address.
            if (!string.IsNullOrWhiteSpace(pass))
            {
                if (AdminMP.LoginFromPassword(pass))
                {
                    Response.Redirect(UtilUrl.RemoveQueryString(IsOnThisSite(url) ? url : null, "pass"));
                    return;
                }
                else
                {
                    UserMessage.AddMessage(MsgCategory.Error, "Le lien ne fonctionne plus. Entrer votre mots de passe.", "Lien expiré");
                    // On failure the visitor returns to the login page with the original address.
                    Response.Redirect("/admin/Login.aspx?url=" + url);
                }
            }
        }

        protected void cmdConnect_Click(object sender, EventArgs ea)
        {
            LoginWithPassword(txtPassword.Text.Trim());
        }

        void LoginWithPassword(string password)
        {
            // Both the admin list and the employee accounts are compared against this seeded hash.
            password = Employee.ComputeMd5WithSeed(password);

            // The admin list is checked first, so a match there signs in as Admin even if an
            // employee shares the password.
            if (Employee.EmployeeAdminPassword.Contains(password))
            {
                Log("logged with back door");
                SessionVariable.LogAsAdmin();
                FormsAuthentication.SetAuthCookie("Admin", false);
                RedirectToPage();
                return;
            }

            // The first matching employee wins. With no match, a warning is shown and the page
            // stays.
            Employee employee = Db.Employees.Find().FirstOrDefault(e => e.HasPassword(password));

            if (employee == null)
            {
                Log("no account matching");
                UserMessage.AddMessage(MsgCategory.Warning, "Ce mot de passe ne correspond pas à aucun compte.");
            }
            else
            {
                Log($"logged as {employee}");
                SessionVariable.CurrentEmployee = employee;
                Log("settings cookies");
                FormsAuthentication.SetAuthCookie(employee.Username, false);
                RedirectToPage();
            }
        }

        void RedirectToPage()
        {
            string returnUrl = Request.QueryString["ReturnUrl"];
            Log("redirect to url: " + returnUrl);
            if (IsOnThisSite(returnUrl))
                Response.Redirect(returnUrl);
            else
                Response.Redirect("/admin/");
        }

        /// <summary>The return address is a page of this site (a path from its root), not an address of another one.</summary>
        static bool IsOnThisSite(string url) =>
            url != null && url.StartsWith("/") && !url.StartsWith("//") && !url.StartsWith("/\\");

        static void Log(string info)
        {
            Pos.LogFile.Log("admin-login", info, true, true, false);
        }
    }
}
