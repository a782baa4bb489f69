using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Pos.Shared;

namespace Oblelor.Database
{
    public class DatabaseCustomer : DatabaseWithNotification<Customer>
    {
        public DatabaseCustomer(CommunicationServer server) : base("customer", server)
        {
        }

        /// <summary>The customer of the e-mail address (any case); null when none.</summary>
        public Customer GetByEmail(string email) =>
            string.IsNullOrWhiteSpace(email) ? null : Select(" where Email = @email", new[] { new SqlParameter("@email", email.Trim()) }).FirstOrDefault();

        /// <summary>The customer whose wish list has that code; null when none.</summary>
        public Customer GetByWishlistCode(string code) =>
            string.IsNullOrWhiteSpace(code) ? null : Select(" where WishListCode = @code", new[] { new SqlParameter("@code", code.Trim()) }).FirstOrDefault();

        /// <summary>The customers of that name (any case, spaces around ignored).</summary>
        public List<Customer> FindByName(string name) =>
            string.IsNullOrWhiteSpace(name) ? new List<Customer>() : Find().Where(c => string.Equals(c.Name?.Trim(), name.Trim(), System.StringComparison.CurrentCultureIgnoreCase)).ToList();

        /// <summary>The customers taking part in the contest.</summary>
        public List<Customer> FindInContest() => Select(" where contest = 1", new SqlParameter[0]);

        /// <summary>The customer's name; empty for none.</summary>
        public string GetName(int idCustomer) => idCustomer == 0 ? "" : Cache(idCustomer)?.Name ?? "";

        protected override Dictionary<string, object> Columns(Customer obj) => new Dictionary<string, object>
        {
            ["Email"] = obj.Email, ["Newsletter"] = obj.Newsletter, ["DateCreated"] = obj.DateCreated, ["WishListCode"] = obj.WishListCode, ["contest"] = obj.Contest,
        };
    }
}
