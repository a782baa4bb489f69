/*
 * Handles a customer's password recovery request by email address. An email query parameter
 * prefills the box and runs the lookup at once on the first request; otherwise the button handler
 * runs it. An unknown address shows an error message, and a known one triggers the customer's
 * confirmation email.
 */
using System;
using WebSite;
using Pos.Shared;

public partial class ForgotPasswordPage : WebSite.PublicPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!IsPostBack)
            {
                this.txtPasswordRecovery.Text = Request.QueryString["email"];
                if (!string.IsNullOrWhiteSpace(this.txtPasswordRecovery.Text))
                    cmdRecuperatePassword_Click(null, null);
            }
            // Pressing a key in the text box goes through the clickButton script, which targets
            // the lost-password button by its rendered ClientID.
            this.txtPasswordRecovery.Attributes.Add("onkeypress", "return clickButton(event,'" + cmdLostPassword.ClientID + "')");
        }
        catch (System.Threading.ThreadAbortException) { }
        catch (Exception ex)
        {
            ExceptionLog.Log("Error in ForgotPasswordPage", ex);
            throw;
        }
    }

    protected void cmdRecuperatePassword_Click(object sender, EventArgs e)
    {
        var customer = Db.Customers.GetByEmail(this.txtPasswordRecovery.Text.Trim());
        if (customer == null)
        {
            WebSite.UserMessage.AddMessage(MsgCategory.Error,
                                           String.Format(Translation.GetText("LogginUserNotFound"), this.txtPasswordRecovery.Text));
            return;
        }

        customer.SendEmailToConfirmEmail();
    }
}
