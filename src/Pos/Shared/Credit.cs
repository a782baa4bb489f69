using System;
using System.Data.SqlClient;
using WebSite;

namespace Pos.Shared
{
    /// <summary>A movement of a customer's credit notes (table credit): credit given (positive) or used (negative).</summary>
    public class Credit
    {
        public int Id { get; set; }
        public int IdCustomer { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; } = DateTime.Now;

        public void Save() => Id = Convert.ToInt32(Sql.ExectScalar("insert into credit (IdCustomer, Amount, [Date]) values (@c, @a, @d); select SCOPE_IDENTITY()",
            new SqlParameter("@c", IdCustomer), new SqlParameter("@a", Amount), new SqlParameter("@d", Date)));

        /// <summary>Gives the saved movement that date (the day it was given in the system it comes from).</summary>
        public void SaveDate(DateTime date)
        {
            Date = date;
            Sql.ExectSql("update credit set [Date] = @d where id = @id", new[] { new SqlParameter("@d", date), new SqlParameter("@id", Id) });
        }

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
