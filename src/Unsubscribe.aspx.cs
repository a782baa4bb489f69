/*
 * Handles an unsubscribe link. The id query value is read as a campaign recipient GUID, the
 * recipient is marked as unsubscribed, and the matching customer's newsletter flag is cleared.
 * Labels show the customer's name and email and which of two outcomes applied.
 */
using Oblelor.Controls;
using Oblelor.Database;
using Oblelor.Mail;
using Oblelor.Security;
using Oblelor.Types;
using Oblelor.Web;
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace WebSite
{
    public class Unsubscribe : PublicPage
    {
        protected Label lblName;
        protected Label lblEmail;
        protected Label lblUnsubscribe;
        protected Label lblNotSubscribe;

        protected void Page_Load(object sender, EventArgs e)
        {
            string id = Request.QueryString["id"];
            if (!string.IsNullOrWhiteSpace(id))
            {
                try
                {
                    var campaign = Newsletter.CampaignRecipient.Select(new Guid(id));
                    // An unknown recipient ends the load silently and leaves every label
                    // unchanged.
                    if (campaign == null) return;
                    // The recipient is saved before the customer lookup, so it stays marked even
                    // when no customer is found.
                    campaign.UnsubscribeByUser = true;
                    campaign.Save();
                    var user = Db.Customers.Get(campaign.IdUser);
                    if (user == null)
                    {
                        lblName.Text = "Utilisateur non trouvé";
                        return;
                    }

                    // A customer already off the newsletter is not saved again; only the label
                    // that is shown differs.
                    if (user.Newsletter)
                    {
                        user.Newsletter = false;
                        user.Save();
                        lblUnsubscribe.Visible = true;
                    }
                    else
                    {
                        lblNotSubscribe.Visible = true;
                    }

                    lblName.Text = user.Name;
                    lblEmail.Text = user.Email;
                }
                catch (Exception ex)
                {
                    // Any failure is logged and its message is shown in the name label. This
                    // includes a malformed id thrown by new Guid.
                    ExceptionLog.Log("Error in unsubscribe with id " + id, ex);
                    lblName.Text = ex.Message;
                }
            }
        }
    }
}
