/*
 * Lets a visitor turn newsletter mail on or off for an email address. Page_Load fills the address
 * from the query string on first load. When a campaign reference is given and that address matched
 * no customer, it swaps in the email of the campaign recipient's customer record. cmdSave_Click
 * reads the yes/no choice and finds the customer by the typed address. An unknown address either
 * gets a new Customer (subscribe) or only a notice (unsubscribe). Otherwise the flag is saved,
 * logged and confirmed.
 */
using System;
using System.Linq;
using Translation=Pos.Shared.Translation;
using Customer=Pos.Shared.Customer;
using UtilCrypto=Oblelor.Security.UtilCrypto;
using Util=Pos.Shared.Util;
using Newtonsoft.Json;

namespace WebSite
{
    public class Inscription_Journal : PublicPage
    {
        protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
        protected System.Web.UI.WebControls.TextBox txtEmail;
        protected System.Web.UI.WebControls.RequiredFieldValidator valReqEmail;
        protected System.Web.UI.WebControls.RegularExpressionValidator valRegEmail;
        protected System.Web.UI.WebControls.RadioButtonList lstChoice;
        protected System.Web.UI.WebControls.Button cmdSave;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Set on every load, postbacks included, so the validator always checks this pattern
            // before cmdSave_Click runs.
            this.valRegEmail.ValidationExpression = "^(([-._+0-9a-zA-Z'])+@(([0-9a-zA-Z])+([-0-9a-zA-Z])*\\.)+[a-zA-Z]{2,9})$";
            if (!IsPostBack)
            {
                // Only on first load; on a postback the box keeps what the user typed. The
                // customer lookup on the next line uses the trimmed value.
                this.txtEmail.Text = Request.QueryString["e"];
                var customer = Db.Customers.GetByEmail(txtEmail.Text.Trim());
                //if url newsletter campaign, no need customer to register.
                var cc = Request.QueryString["ref"];
                // The campaign reference only matters when the "e" address matched no customer. A
                // value that StrToGuid turns into Guid.Empty is ignored.
                if (!string.IsNullOrWhiteSpace(cc))
                {
                    var idCamp = Util.StrToGuid(cc);
                    if(idCamp!=System.Guid.Empty)
                    {
                        var recipientSelected = Newsletter.CampaignRecipient.Select(idCamp);
                        // The recipient lookup runs even when a customer was already found, but
                        // its result is used only when none was.
                        if (recipientSelected != null && customer == null)
                        {
                            customer = Db.Customers.Get(recipientSelected.IdUser);
                            if(customer!=null)
                            {
                                this.txtEmail.Text = customer.Email;
                            }
                        }
                    }
                }
            }
        }
        protected void cmdSave_Click(object sender, EventArgs e)
        {
            // The list values are parsed as booleans: true subscribes, false unsubscribes.
            bool choice = bool.Parse(this.lstChoice.SelectedValue);
            string email = this.txtEmail.Text.Trim();
            var customer = Db.Customers.GetByEmail(email);
            if(customer==null)
            {
                // Subscribing with an unknown address creates a customer holding only the email.
                // Unsubscribing an unknown address saves nothing and shows the same unsubscribe
                // text, but as Info.
                if(choice)
                {
                    customer = new Customer();
                    customer.Email = email;
                }
                else
                {
                    UserMessage.AddMessage(MsgCategory.Info, Translation.GetText("NewsletterUnsubscribe"), Translation.GetText("Newsletter"));
                    return;
                }
            }
            customer.Newsletter = choice;
            // LastLogIn is stamped on every save from this page, new customers included.
            customer.LastLogIn = DateTime.Now;
            customer.Save();
            // Only the email and the new flag go to the log, serialized as JSON.
            Pos.LogFile.Log("account-update", JsonConvert.SerializeObject(new { customer.Email, customer.Newsletter }));
            if (choice)
            {
                UserMessage.AddMessage(MsgCategory.Success, Translation.GetText("NewsletterSubscribe"), Translation.GetText("Newsletter"));
            }
            else
            {
                UserMessage.AddMessage(MsgCategory.Danger, Translation.GetText("NewsletterUnsubscribe"), Translation.GetText("Newsletter"));
            }
        }
    }
}
