/*
 * The member count of a list, named as in MailChimp's JSON.
 */
namespace Oblelor.Modules.MailChimp
{
    public class MailChimpListStats
    {
        public int member_count { get; set; }
    }
}
