using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WebSite;

namespace Pos.Shared
{
    /// <summary>A movement of a gift card (table Gift): its sale (positive) or what a purchase took from it (negative).</summary>
    public class GiftTransaction
    {
        public string Number { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; } = DateTime.Now;
        public int IdCustomer { get; set; }

        public void Save() => Sql.ExectSql("insert into gift (number, amount, [date], userid) values (@n, @a, @d, @c)", new[]
        {
            new SqlParameter("@n", Number), new SqlParameter("@a", Amount), new SqlParameter("@d", Date),
            new SqlParameter("@c", IdCustomer == 0 ? (object)DBNull.Value : IdCustomer),
        });

        /// <summary>Gives the saved movement that date (the day the card was sold in the system it comes from).</summary>
        public void SetDate(DateTime date)
        {
            Sql.ExectSql("update gift set [date] = @new where number = @n and amount = @a and [date] = @old", new[]
            {
                new SqlParameter("@new", date), new SqlParameter("@n", Number), new SqlParameter("@a", Amount), new SqlParameter("@old", Date),
            });
            Date = date;
        }

        /// <summary>The movements of the card, oldest first.</summary>
        public static List<GiftTransaction> Find(string number)
        {
            var list = new List<GiftTransaction>();
            using (var conn = Sql.GetConnection())
            using (var reader = Sql.CreateCommand(conn, "select number, amount, [date], userid from gift where number = @n order by [date]", new SqlParameter("@n", number ?? "")).ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(new GiftTransaction
                    {
                        Number = reader.GetString(0), Amount = Sql.DbNullToDecimal(reader[1]),
                        Date = reader[2] is DBNull ? DateTime.MinValue : reader.GetDateTime(2), IdCustomer = Sql.DbNullToInt(reader[3]),
                    });
                }
            }
            return list;
        }

        /// <summary>Resets the card to a new, unused one: its movements are removed, so that it can be sold again.</summary>
        public static void ReInitialise(string number) =>
            Sql.ExectSql("delete from gift where number = @n", new[] { new SqlParameter("@n", number) });

        /// <summary>The card's balance, the sum of its movements; null when it has none or is expired.</summary>
        public static GiftCardInfo GetGiftCardInfo(string number)
        {
            using (var conn = Sql.GetConnection())
            using (var reader = Sql.CreateCommand(conn, "select count(*), sum(amount) from gift where number = @n and number not in (select number from gift where validto < getdate())",
                new SqlParameter("@n", number ?? "")).ExecuteReader())
            {
                return reader.Read() && reader.GetInt32(0) > 0 ? new GiftCardInfo { Number = number, Balance = Math.Round(Sql.DbNullToDecimal(reader[1]), 2) } : null;
            }
        }
    }
}
