namespace Oblelor.Modules.MailChimp
{
    /// <summary>A member of a list as the MailChimp API gives and takes it.</summary>
    public class MailChimpMember
    {
        public string email_address { get; set; }
        public string status { get; set; }
        public string status_if_new { get; set; }
        public MailChimpMergeFields merge_fields { get; set; } = new MailChimpMergeFields();
    }
}
