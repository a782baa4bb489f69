/*
 * Lists gift cards that still carry a balance and hands them to client script as a JSON string.
 * Find runs one SQL query that groups gift rows by card number, then looks up each card's
 * customer. Page_Load sorts the result by customer name and embeds it in a startup script.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using WebSite;
using WebSite.Admin;
using Pos.Shared;
using Oblelor;

namespace WebSite.Admin
{
    public partial class GiftCards : AdminPage
    {

        public class GiftCardData
        {
            public string Number;
            public decimal Amount;
            public string Customer;

            public static List<GiftCardData> Find(IDatabase db)
            {
                List<GiftCardData> result = new List<GiftCardData>();
                using(var conn = Sql.GetConnection())
                {
                    // A card's balance is the sum of its amounts. A card is dropped if any of its
                    // rows has validTo in the past or if its balance is zero. Cards come newest
                    // first by their earliest date.
                    var command = new SqlCommand(@"select * from
(select [number], Max(amount) amtInit, sum(amount) amt, count(amount) nbtrans , min([date]) date, 
max(userid) userid, max(validfrom) validfrom, max(validto) validto
from gift (nolock)
where number not in (select number from gift where validTo < getdate())
group by [number]) a
where amt != 0  
order by date desc", conn);
                    using (var r = command.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            var customerId = Sql.DbNullToInt(r["userid"]);
                            // One customer lookup per card; a customer that is not found shows as
                            // # followed by the id.
                            var customer = db.Customers.Get(customerId);
                            result.Add(new GiftCardData
                            {
                                Number = (string) r["number"],
                                Amount = (decimal) r["amt"],
                                Customer = customer?.Name ?? $"#{customerId}"
                            });
                        }
                    }
                }
                return result;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The JSON is JavaScript-string-encoded so it fits inside single quotes, which means
            // _giftcards holds text the client must parse.
            Page.ClientScript.RegisterStartupScript(this.GetType(),
                "GiftCards", "var _giftcards = '" +
                        HttpUtility.JavaScriptStringEncode(JsonConvert.SerializeObject(GiftCardData.Find(this.Db).OrderBy(c => c.Customer))) + "';", true);
        }
    }
}
