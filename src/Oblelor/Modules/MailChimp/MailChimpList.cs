namespace Oblelor.Modules.MailChimp
{
    /// <summary>A list (audience) as the MailChimp API gives it.</summary>
    public class MailChimpList
    {
        public string id { get; set; }
        public string name { get; set; }
        public MailChimpListStats stats { get; set; } = new MailChimpListStats();
    }
}
