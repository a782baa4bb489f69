using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Net.Mail;
using Pos.Shared;

namespace Oblelor
{
    public static class SendEmail
    {
        /// <summary>Sends an HTML e-mail from the site's address through the mail server of the settings.</summary>
        public static void Send(string to, string subject, string html, string from = null)
        {
            var smtp = Settings.Current.Smtp;
            using (var client = new SmtpClient(smtp.Host, smtp.Port) { EnableSsl = smtp.EnableSsl })
            using (var message = new MailMessage(string.IsNullOrEmpty(from) ? Settings.Current.Email ?? "noreply@localhost" : from, to, subject, html) { IsBodyHtml = true })
            {
                if (!string.IsNullOrEmpty(smtp.Username))
                {
                    client.Credentials = new NetworkCredential(smtp.Username, smtp.Password);
                }
                client.Send(message);
            }
        }

        /// <summary>
        /// Mails the customer the e-mail page at that address under /fr/emails/ (fetched from the site,
        /// in the customer's language): its title is the subject, what it renders the body. From the
        /// given address, the site's when none; on a background thread when sendAsync.
        /// </summary>
        public static SendMailStatus SendToCustomer(string url, Customer customer, out string reason, bool sendAsync, string from = null)
        {
            reason = null;
            if (!Util.IsEmailValid(customer?.Email))
            {
                reason = "Invalid e-mail address: " + customer?.Email;
                return SendMailStatus.NoEmail;
            }
            string html;
            try
            {
                html = GetPage(url);
            }
            catch (Exception ex)
            {
                reason = ex.Message;
                return SendMailStatus.Error;
            }
            var subject = GetTitle(html);
            if (sendAsync)
            {
                Task.Run(() => Send(customer.Email, subject, html, from));
                return SendMailStatus.Sended;
            }
            try
            {
                Send(customer.Email, subject, html, from);
                return SendMailStatus.Sended;
            }
            catch (Exception ex)
            {
                reason = ex.Message;
                return SendMailStatus.Error;
            }
        }

        /// <summary>The key that the site's own fetch of an e-mail page carries, new at each start of the site.</summary>
        private static readonly string PageKey = Guid.NewGuid().ToString("N");
        private const string PageKeyHeader = "X-Oblelor-Email-Key";

        /// <summary>The request is the site's own fetch of an e-mail page (GetPage): only it has the pages show the customer or supplier that an id names.</summary>
        public static bool FetchedBySite(System.Web.HttpRequest request) => request.Headers[PageKeyHeader] == PageKey;

        /// <summary>What the e-mail page (its address under /fr/emails/, or absolute) renders.</summary>
        public static string GetPage(string url)
        {
            var absolute = url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? url : Settings.Current.WebSite.TrimEnd('/') + "/fr/emails/" + url.TrimStart('/');
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers.Add(PageKeyHeader, PageKey);
                return client.DownloadString(absolute);
            }
        }

        /// <summary>The text of the page's title element.</summary>
        public static string GetTitle(string html)
        {
            var match = Regex.Match(html ?? "", "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value.Trim()) : "";
        }
    }
}
