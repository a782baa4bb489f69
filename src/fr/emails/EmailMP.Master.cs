/*
 * Master page for the email templates. Page_Load identifies the recipient either from a campaign
 * recipient id or, when the site itself fetches the page, from a customer id. It then exposes the
 * name, email, tracking id, company, site and logo to the markup and sets the translation
 * language. Without either id it falls back to a placeholder preview recipient.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Oblelor;
using Pos.Shared;

namespace WebSite.Fr.emails
{
    /// <summary>
    /// Page de base pour les pages de web
    /// </summary>
    public partial class EmailMP : MasterPage
    {
        /// <summary>
        /// Data du client
        /// </summary>
        protected Customer Customer;

        /// <summary>
        /// Référence à la base de donnée
        /// </summary>
        IDatabase Db;

        protected ContentPlaceHolder cp;

        protected string Name
        {
            get
            {
                // Customer is replaced in Page_Load, so this always reads an object set during
                // load.
                return Customer.Name;
            }
        }

        protected string CompanyName
        {
            get
            {
                return Settings.Current.Name;
            }
        }


        protected string WebSite
        {
            get
            {
                return Settings.Current.WebSite;
            }
        }

        protected string UrlLogo
        {
            get
            {
                // First throws when there is no active online store.
                return DatabaseInterface.ActiveStoresOnline.First().UrlLogo;
            }
        }

        /// <summary>
        /// Guid id utilisé dans le tracking dans les mails
        /// </summary>
        public string IdUnique
        {
            get;
            private set;
        }

        protected string Email
        {
            get;
            private set;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Customer = new Customer();
            Db = GlobalDb.DefaultNotNull;

            // A campaign recipient id takes priority over a customer id.
            var id = Util.StrToGuid(Request.QueryString["id"]);
            if (id != Guid.Empty)
            {
                var recipient = Newsletter.CampaignRecipient.Select(id);

                if (recipient == null)
                {
                    // An unknown recipient gets a marker email; the early return leaves IdUnique
                    // null and skips setting the language.
                    Email = "notfound";
                    return;
                }

                Email = recipient.Email;
                IdUnique = recipient.IdUnique.ToString("N");
                // When no customer is found, the blank customer created above is kept.
                Customer = Db.Customers.Get(recipient.IdUser) ?? Customer;
            }
            else
            {
                // The customer id is honoured only when the request comes from the site itself;
                // otherwise it counts as 0.
                var idCustomer = SendEmail.FetchedBySite(Request) ? Util.StrToInt(Request.QueryString["idCustomer"], 0) : 0;
                if (idCustomer != 0)
                {
                    Customer = Db.Customers.Get(idCustomer) ?? Customer;
                    Email = Customer.Email;
                    IdUnique = Guid.Empty.ToString("N");
                }
                else
                {
                    // Preview values are used, with the all-zero Guid as tracking id.
                    Email = "email@example.com";
                    IdUnique = Guid.Empty.ToString("N");
                }
            }

            if (Customer != null)
                Translation.Lang = Customer.Lang;
        }
    }
}
