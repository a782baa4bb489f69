using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Oblelor;
using WebSite;

namespace Pos.Shared
{
    /// <summary>
    /// The template of one automatic e-mail (table Communications, keyed by its type): French and
    /// English title and HTML, shown by fr/emails/GenericPage.aspx with {0} the e-mail, {1} the order,
    /// {2} the name and {3:key} the value of key in the query string.
    /// </summary>
    public class Communication
    {
        public CommunicationType Id { get; set; }
        public bool Enable { get; set; }
        public string TitleFr { get; set; }
        public string TitleEn { get; set; }
        public string HtmlFr { get; set; }
        public string HtmlEn { get; set; }

        [JsonIgnore]
        public string Title => Translation.Lang == "en" && !string.IsNullOrEmpty(TitleEn) ? TitleEn : TitleFr;

        [JsonIgnore]
        public string Html => Translation.Lang == "en" && !string.IsNullOrEmpty(HtmlEn) ? HtmlEn : HtmlFr;

        /// <summary>The template of the type; a new, disabled one when none is stored.</summary>
        public static Communication Select(CommunicationType type)
        {
            var data = Sql.ExectScalar("select data from Communications where id = @id", new SqlParameter("@id", (int)type)) as byte[];
            var com = data == null ? new Communication() : JsonConvert.DeserializeObject<Communication>(Encoding.UTF8.GetString(data));
            com.Id = type;
            return com;
        }

        public void Save()
        {
            var parameters = new[] { new SqlParameter("@id", (int)Id), new SqlParameter("@data", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this))) };
            if (Sql.ExectSql("update Communications set data = @data where id = @id", parameters) == 0)
                Sql.ExectSql("insert into Communications (id, data) values (@id, @data)",
                    new[] { new SqlParameter("@id", (int)Id), new SqlParameter("@data", parameters[1].Value) });
        }

        /// <summary>Mails the customer this e-mail in their language, the values filling its {3:key} fields.</summary>
        public SendMailStatus Send(Customer customer, Dictionary<string, string> values, out string error)
        {
            var url = $"GenericPage.aspx?idCommunication={(int)Id}&idCustomer={customer.Id}&lang={customer.Lang}"
                + string.Concat((values ?? new Dictionary<string, string>()).Select(v => "&" + HttpUtility.UrlEncode(v.Key) + "=" + HttpUtility.UrlEncode(v.Value)));
            return SendEmail.SendToCustomer(url, customer, out error, false);
        }

        /// <summary>Mails the supplier this e-mail (GenericPage.aspx reads the supplier as idCustomer).</summary>
        public SendMailStatus SendSupplier(Category supplier, bool sendAsync)
        {
            if (string.IsNullOrEmpty(supplier.OnlineAccessToken))
            {
                // The access link (GenericPage) carries the supplier's token: a new one the first time.
                supplier.OnlineAccessToken = System.Guid.NewGuid().ToString("N");
                supplier.Save();
            }
            var asCustomer = new Customer { Id = supplier.Id, Email = supplier.Email };
            return SendEmail.SendToCustomer($"GenericPage.aspx?idCommunication={(int)Id}&idCustomer={supplier.Id}", asCustomer, out _, sendAsync);
        }
    }
}
