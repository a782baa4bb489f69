using Pos.Shared;

namespace Oblelor.Modules.MailChimp
{
    /// <summary>Keeps the newsletter customers and the chosen MailChimp list in step.</summary>
    public class MailChimpCustomerSync
    {
        private readonly IDatabase _db;

        public MailChimpCustomerSync(IDatabase db)
        {
            _db = db;
            MailChimpSettings = new MailChimpSetting(Settings.Current);
            Api = new MailChimpApi(MailChimpSettings);
        }

        public MailChimpSetting MailChimpSettings { get; }

        public MailChimpApi Api { get; }

        /// <summary>Takes off the newsletter the customers who unsubscribed from the list; the number taken off.</summary>
        public int SyncUnsubscribe()
        {
            var nb = 0;
            foreach (var member in Api.GetMembers("unsubscribed"))
            {
                var customer = _db.Customers.GetByEmail(member.email_address);
                if (customer?.Newsletter == true)
                {
                    customer.Newsletter = false;
                    customer.Save();
                    nb++;
                }
            }
            return nb;
        }
    }
}
