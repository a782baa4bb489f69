/*
 * Handles sign-in and sign-out. On the first request it prefills the email from the session
 * customer or the email query parameter. Action=logout clears the session and sends the user back
 * to the last visited category or the language home page. The login button passes the trimmed
 * credentials to SessionVariable.Login and shows any exception message as an error.
 */
using Pos.Shared;
using System;
using WebSite;

public partial class LoginPage : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            var customer = SessionVariable.CurrentCustomer;
            if (!IsPostBack)
            {
                if (customer != null)
                    this.txtEmail.Text = customer.Email;
                else if (Request.QueryString["email"] != null)
                    this.txtEmail.Text = Request.QueryString["email"];

                string action = Request.QueryString["Action"];
                if (!string.IsNullOrWhiteSpace(action))
                {
                    if (action.Equals("logout", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // ?? binds looser than +, so the fallback is the whole "/lang/" string,
                        // such as "/fr/" when Lang is "fr"; the value is read before LogOut runs.
                        var returnUrl = SessionVariable.LastCategoryVisited ?? "/" + Translation.Lang + "/";
                        SessionVariable.LogOut();

                        Response.Redirect(returnUrl);
                    }
                }
            }
        }
        catch (System.Threading.ThreadAbortException) { }
        catch (Exception ex)
        {
            ExceptionLog.Log("Error in login", ex);
            throw;
        }

        // Runs on every request, outside the try, and defines the script variable
        // _DisableSelfRegister when accounts cannot be created.
        if (!Settings.Current.CanCreateAccount)
        {
            ClientScript.RegisterClientScriptBlock(GetType(), "_DisableSelfRegister", "var _DisableSelfRegister = true;", true);
        }
    }

    protected void cmdLoggin_Click(object sender, EventArgs e)
    {
        try
        {
            SessionVariable.Login(this.txtEmail.Text.Trim(), this.txtPassword.Text.Trim());
        }
        catch (System.Threading.ThreadAbortException) { }
        catch (Exception ex)
        {
            WebSite.UserMessage.AddMessage(MsgCategory.Error, ex.Message, "Error Login");
        }
    }
}
