/*
 * Unsubscribes customers from the newsletter in bulk from a pasted block of text. The click
 * handler reads the text box line by line, takes the first e-mail-shaped substring from each line,
 * looks up the customer by that address and clears the Newsletter flag, then reports how many
 * records changed. Page_Load only requires the customer-edit permission.
 */
using Pos.Shared;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.HtmlControls;
using Oblelor;
using Oblelor.Admin.Import;

namespace WebSite.Admin
{
    public class CustomerUnsubscribeMass : AdminPage
    {
        protected System.Web.UI.WebControls.TextBox txtEmail;
        protected System.Web.UI.WebControls.Button cmdUnsubscribe;

        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.CustomerManagementEdit);
        }

        protected void cmdUnsubscribe_Click(object sender, EventArgs e)
        {
            var reader = new System.IO.StringReader(txtEmail.Text);
            int saved = 0;
            while (true)
            {
                var line = reader.ReadLine();
                if (line == null)
                {
                    break;
                }

                // The pattern needs at least one dot after the @ part. A line holding several
                // addresses affects only the first match, and lines with no match are skipped.
                var ex = new Regex(@"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*",
                    RegexOptions.IgnoreCase);
                var matches = ex.Matches(line);
                if (matches.Count > 0)
                {
                    var email = matches[0].Value;
                    var cust = Db.Customers.GetByEmail(email);
                    if (cust != null)
                    {
                        // Only customers still subscribed are saved and counted, so unknown or
                        // already-unsubscribed addresses leave the total unchanged.
                        if (cust.Newsletter)
                        {
                            cust.Newsletter = false;
                            cust.Save();
                            saved++;
                        }
                    }
                }
            }
            UserMessage.AddMessage(MsgCategory.Success, String.Format("Désabonnement de {0} clients", saved));
        }
    }
}
