/*
 * Renders a generic email page for one communication type taken from the query string. Page_Load
 * resolves the recipient: a supplier category for the supplier inventory email, or else a campaign
 * recipient, a customer id or an internet order. It then falls back to placeholder name and email
 * and formats the page title. EmailContent fills the communication's HTML template with those
 * values and strips HTML comments. CustomFieldFormat lets a template pull any query-string value
 * through a format specifier.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Oblelor;
using Pos.Shared;
using WebSite.Fournisseur;
using static Pos.Shared.Category;

namespace WebSite.Fr.emails
{
    public partial class GenericPage : PublicPage
    {
        InternetOrder _internetOrder;

        protected string Name
        {
            get;
            set;
        }
        protected string Email
        {
            get;
            set;
        }
        protected Customer Customer;

        protected string Logo
        {
            get
            {
                return Db.Stores.Get(Settings.Current.IdStoreDefault)?.UrlLogo;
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

        Category _supplier;
        private Communication _comm;

        /// <summary>
        /// Guid id utilisé dans le tracking dans les mails
        /// </summary>
        public string IdUnique
        {
            get;
            private set;
        }


        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing or non-numeric value gives 0.
            var idCommunication = (CommunicationType)Util.StrToInt( Request.QueryString["idCommunication"], 0);
            // The customer id is honoured only when the site itself fetches the page.
            var idCustomer = SendEmail.FetchedBySite(Request) ? Util.StrToInt(Request.QueryString["idCustomer"],0) : 0;

            if (idCommunication == CommunicationType.SupplierInventoryAndSalesEmail)
            {
                // For supplier emails the id names a category, not a customer.
                _supplier = Db.Categories.Get(idCustomer);
                if (_supplier != null)
                {
                    Email = _supplier.Email;
                    Name = _supplier.Title;
                }
            }
            else
            {
                var id = Util.StrToGuid(Request.QueryString["id"]);
                if (id != Guid.Empty)
                {
                    var recipient = Newsletter.CampaignRecipient.Select(id);

                    if (recipient != null)
                    {
                        IdUnique = recipient.IdUnique.ToString("N");
                        Customer = Db.Customers.Get( recipient.IdUser);
                    }
                }

                // A customer id is used only when the campaign recipient gave no customer; the
                // tracking id is then the all-zero Guid.
                if( Customer == null && idCustomer != 0)
                {
                    Customer = Db.Customers.Get(idCustomer);
                    IdUnique = Guid.Empty.ToString("N");
                }

                if (Customer != null)
                {
                    Email = Customer.Email;
                    Name = Customer.Name;
                }

                // A missing order id becomes 0.
                _internetOrder = InternetOrder.Select( Util.StrToInt( Request.QueryString["idInternetOrder"], 0));
            }

            if (Customer != null)
                Translation.Lang = Customer.Lang;


            // Placeholders keep the template formatting working when no recipient was found.
            Email ??= "email@example.com";
            Name ??= "Prénom Nom";

            _comm = Communication.Select(idCommunication);

            if (_comm?.Title != null)
            {
                Page.Title = _comm.Title;
                // This type's title takes only {0}, the title of the order's last line, which
                // stays null when there is no order or no lines.
                if (idCommunication == CommunicationType.InternetOrderStatusChanged)
                {
                    string title = null;
                    if (_internetOrder != null)
                    {
                        if (_internetOrder.Lines?.Count > 0)
                            title = _internetOrder.Lines.Last().GetTitle(_internetOrder.Lang);
                    }

                    Page.Title = string.Format(_comm.Title, title);
                }
                else
                    Page.Title = string.Format(_comm.Title, Email, _internetOrder?.Id, Name, new CustomFieldFormat( Request.QueryString));
            }

            // The charset is declared both as a meta charset tag and as a Content-Type meta, and
            // the response encodings are set to UTF-8.
            var header = new HtmlGenericControl("meta");
            header.Attributes.Add("charset", "utf-8");
            Page.Header.Controls.Add(header);

            var meta = new HtmlMeta();
            meta.Name = "Content-Type";
            meta.Content = "text/html; charset=utf-8";
            Page.Header.Controls.Add(meta);

            Response.ContentEncoding = Encoding.UTF8;
            Response.HeaderEncoding = Encoding.UTF8;
        }


        public string EmailContent
        {
            get
            {
                var output = new StringBuilder();

                // A missing or None communication returns a message instead of a template.
                if (_comm == null || _comm.Id == CommunicationType.None)
                    return "Type de communication non trouvé";

                string html = _comm.Html;

                if (_comm.Id == CommunicationType.SupplierInventoryAndSalesEmail)
                {
                    if (_supplier == null)
                        output.Append("Fournisseur non trouvé dans la base de donnée avec le courriel " + Email);
                    else
                    {
                        // This query is inserted as {1} in the template; the supplier portal reads
                        // email and OnlineAccessToken from it to accept the link.
                        var tag = "?email=" + Email;
                        tag += "&OnlineAccessToken=" + _supplier.OnlineAccessToken;
                        output.AppendFormat(html, Name, tag);
                    }
                }
                else
                {
                    output.AppendFormat(html, Email, _internetOrder?.Id, Name, new CustomFieldFormat(Request.QueryString));
                }

                // Non-greedy and spanning lines, so each HTML comment is removed separately, even
                // across line breaks.
                return Regex.Replace(output.ToString(), "<!--.*?-->", string.Empty, RegexOptions.Singleline);
            }
        }
    }

    /// <summary>
    /// Lets a template write {3:key} to insert the query-string value named key, HTML-encoded, or
    /// nothing when it is absent; for example key=a&lt;b renders a&amp;lt;b.
    /// </summary>
    public class CustomFieldFormat : IFormattable
    {
        NameValueCollection _tags;
        public CustomFieldFormat(NameValueCollection tags)
        {
            // Copying yields a writable collection, so Add never touches the request's read-only
            // QueryString.
            _tags = new NameValueCollection(tags);
        }

        public void Add(string key, string value)
        {
            _tags.Add(key, value);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Get joins several values for one key with commas before encoding.
            return HttpUtility.HtmlEncode(_tags.Get( format) ?? string.Empty);
        }
    }
}
