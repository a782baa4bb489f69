/*
 * Page that links customers to a MailChimp audience list. It keeps the API key and chosen list in
 * the sync settings, shows list counts, pushes newsletter subscribers to MailChimp and applies
 * unsubscribes back. Every request builds the customer list and a MailChimpCustomerSync in the
 * constructor. Each action ends by rebinding the list drop-down or posting a user message.
 */
using Oblelor.Modules.MailChimp;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebSite;

namespace WebSite.Admin
{
    public partial class MailChimpAdmin : AdminPage
    {
        /// <summary>
        /// Built in the constructor on every request: every customer with a valid email, whether
        /// subscribed or not.
        /// </summary>
        readonly List<Customer> _customers;
        MailChimpCustomerSync mailChimpCustomerSync;

        public MailChimpAdmin()
        {
            _customers = Db.Customers.Find().Where(c => Util.IsEmailValid(c.Email)).ToList();
            mailChimpCustomerSync = new MailChimpCustomerSync(Db);
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.MailChimp);
            if (!IsPostBack)
            {
                txtApiKey.Text = mailChimpCustomerSync.MailChimpSettings.MailChimpApiKey;
                BindLists();
            }
        }

        private void BindLists()
        {
            // Without an enabled configuration, the list section stays hidden and no API call is
            // made.
            if (!mailChimpCustomerSync.MailChimpSettings.IsMailChimpEnabled)
            {
                return;
            }
            divLists.Visible = true;
            try
            {
                // If this call throws, the error is shown as a warning and the drop-down keeps its
                // previous items.
                var lists = mailChimpCustomerSync.Api.GetLists();
                var nb = lists.Count;
                if (nb == 0)
                {
                    UserMessage.AddMessage(MsgCategory.Error, "Aucune liste existe", "Liste d’envoi", "https://us12.admin.mailchimp.com/lists/new-list/", "Créer une nouvelle liste");
                }
                else
                {
                    UserMessage.AddMessage(MsgCategory.Info, $"Vous avez {nb} list(s)");
                }
                divCompare.Visible = false;
                lstList.Items.Clear();
                // Placeholder at index 0, which is why lstList_SelectedIndexChanged ignores index
                // 0.
                lstList.Items.Add("Sélectionner une liste");
                foreach (var list in lists)
                {
                    lstList.Items.Add(new ListItem(list.name, list.id));
                    // The comparison panel is shown only for the list saved in settings. It
                    // compares local subscriber and valid-email counts with the list's member
                    // count.
                    if (list.id == mailChimpCustomerSync.MailChimpSettings.MailChimpList)
                    {
                        lstList.SelectedValue = list.id;
                        divCompare.Visible = true;
                        lblOblelorCount.InnerText = String.Format("Inscrit à l'infolettre: {0}. Client avec courriel valide: {1}", _customers.Count(c => c.Newsletter), _customers.Count);
                        lblMailChimpCount.InnerText = list.stats.member_count.ToString();
                        lblListName.InnerText = list.name;
                    }
                }
            }
            catch (Exception ex)
            {
                UserMessage.AddMessage(MsgCategory.Warn, ex.Message);
            }
        }

        IEnumerable<Customer> FindOblelorCustomer()
        {
            return _customers.Where(c => c.Newsletter);
        }

        protected void cmdTest_Click(object sender, EventArgs e)
        {
            // The key is put into the settings before rebinding, so BindLists tests the newly
            // typed key.
            mailChimpCustomerSync.MailChimpSettings.MailChimpApiKey = txtApiKey.Text;
            BindLists();
        }
        protected void lstList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstList.SelectedIndex > 0)
            {
                mailChimpCustomerSync.MailChimpSettings.MailChimpList = lstList.SelectedValue;
                BindLists();
            }
        }

        protected void cmdTransferToMailChimp_Click(object sender, EventArgs e)
        {
            try
            {
                // Members are keyed by email, ignoring case. Duplicate emails make ToDictionary
                // throw, which the outer catch reports.
                var members = mailChimpCustomerSync.Api.GetMembers().ToDictionary(m => m.email_address, m => m, StringComparer.CurrentCultureIgnoreCase);

                var nb = 0;
                var nbError = 0;
                foreach (var customer in FindOblelorCustomer())
                {
                    // A customer already in the list is skipped when they have no birthday, or
                    // when their "MM/dd" birthday (7 March gives "03/07") matches the member's
                    // BIRTHDAY field. New members and customers with a differing birthday are
                    // synced.
                    if (members.TryGetValue(customer.Email, out var member))
                    {
                        if(customer.BirthDay == DateTime.MinValue)
                        {
                            continue;
                        }
                        else if (customer.BirthDay.ToString("MM/dd", CultureInfo.InvariantCulture) == member.merge_fields.BIRTHDAY)
                        {
                            continue;
                        }
                    }
                    try
                    {
                        mailChimpCustomerSync.Api.SyncToMailChimp(customer);
                        nb++;
                    }
                    catch (Exception ex)
                    {
                        UserMessage.AddMessage(MsgCategory.Error, ex.Message, "Erreur dans l'importation de " + customer.FirstName + " " + customer.LastName + " " + customer.Email);
                        // Post-increment means the check sees 0 through 10 for the first eleven
                        // errors, so the loop stops on the twelfth.
                        if (nbError++ > 10)
                        {
                            UserMessage.AddMessage(MsgCategory.Warn, "Stop... too many errors");
                            break;
                        }
                    }
                }
                UserMessage.AddMessage(MsgCategory.Info, $"Import de {nb} clients complété");
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                // On an exact WebException that carries a response, the response body is used as
                // the message instead of ex.Message.
                if (ex.GetType() == typeof(WebException) && (ex as WebException).Response != null)
                {
                    msg = new StreamReader((ex as WebException).Response.GetResponseStream()).ReadToEnd();
                }
                ExceptionLog.Log("Error in MailChimp transfer " + msg, ex);
                UserMessage.AddMessage(MsgCategory.Warn, msg);
            }
        }
        protected void cmdSyncUnsubscribe_Click(object sender, EventArgs e)
        {
            var nb = mailChimpCustomerSync.SyncUnsubscribe();
            UserMessage.AddMessage(MsgCategory.Info, $"Client(s) enlevé(s): {nb}");
        }
    }
}
