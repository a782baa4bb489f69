using System;
using System.Data.SqlClient;
using WebSite;

namespace Pos.Shared
{
    /// <summary>A movement of a customer's credit notes (table credit): credit given (positive) or used (negative).</summary>
    public class Credit
    {
        public int IdCustomer { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; } = DateTime.Now;

        public void Save() => Sql.ExectSql("insert into credit (IdCustomer, Amount, [Date]) values (@c, @a, @d)", new[]
        {
            new SqlParameter("@c", IdCustomer), new SqlParameter("@a", Amount), new SqlParameter("@d", Date),
        });

        /// <summary>Sets each customer's credit (Customer.Credit) to the balance of their movements; returns how many changed.</summary>
        public static int RecalculateAll()
        {
            var count = 0;
            foreach (var customer in Oblelor.GlobalDb.DefaultNotNull.Customers.Find())
            {
                var balance = GetBalanceOfCustomer(customer.Id);
                if (customer.Credit != balance)
                {
                    customer.Credit = balance;
                    customer.Save();
                    count++;
                }
            }
            return count;
        }

        /// <summary>The customer's balance of credit notes: the sum of their movements.</summary>
        public static decimal GetBalanceOfCustomer(int idCustomer) =>
            idCustomer == 0 ? 0 : Sql.DbNullToDecimal(Sql.ExectScalar("select sum(Amount) from credit where IdCustomer = @c", new SqlParameter("@c", idCustomer)));
    }
}
