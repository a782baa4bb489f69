using System.Net;
using System.Net.Mail;
using Pos.Shared;

namespace Oblelor
{
    public static class SendEmail
    {
        /// <summary>Sends an HTML e-mail from the site's address through the mail server of the settings.</summary>
        public static void Send(string to, string subject, string html)
        {
            var smtp = Settings.Current.Smtp;
            using (var client = new SmtpClient(smtp.Host, smtp.Port) { EnableSsl = smtp.EnableSsl })
            using (var message = new MailMessage(Settings.Current.Email ?? "noreply@localhost", to, subject, html) { IsBodyHtml = true })
            {
                if (!string.IsNullOrEmpty(smtp.Username))
                {
                    client.Credentials = new NetworkCredential(smtp.Username, smtp.Password);
                }
                client.Send(message);
            }
        }
    }
}
