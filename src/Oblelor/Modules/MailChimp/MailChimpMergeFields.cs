namespace Oblelor.Modules.MailChimp
{
    /// <summary>The member's fields: first and last name, birthday as "MM/dd".</summary>
    public class MailChimpMergeFields
    {
        public string FNAME { get; set; }
        public string LNAME { get; set; }
        public string BIRTHDAY { get; set; }
    }
}
