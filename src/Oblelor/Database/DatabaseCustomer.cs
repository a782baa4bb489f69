using System.Collections.Generic;
using Pos.Shared;

namespace Oblelor.Database
{
    public class DatabaseCustomer : DatabaseWithNotification<Customer>
    {
        public DatabaseCustomer(CommunicationServer server) : base("customer", server)
        {
        }

        protected override Dictionary<string, object> Columns(Customer obj) => new Dictionary<string, object> { ["Email"] = obj.Email };
    }
}
