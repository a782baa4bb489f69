namespace Pos.Shared
{
    /// <summary>The mail server of the site's e-mails (private setting Smtp, in JSON).</summary>
    public class SmtpSetting
    {
        public string Host { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 25;
        public string Username { get; set; }
        public string Password { get; set; }
        public bool EnableSsl { get; set; }
    }
}
