using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblelor;
using Pos.Shared;

namespace Gateway
{
    /// <summary>
    /// Card payments through Bambora's payment API (POST {BamboraUrl}/v1/payments, authorized by
    /// the merchant id and API passcode of the private settings BamboraMerchantId and BamboraPasscode).
    /// </summary>
    public class Bambora
    {
        private readonly Settings _settings;

        public Bambora(Settings settings)
        {
            _settings = settings;
        }

        /// <summary>Charges the amount to the card; answers the gateway's transaction id, or throws with the gateway's message when it is not approved.</summary>
        public string Pay(CreditCard card, decimal amount, string orderNumber)
        {
            var body = JsonConvert.SerializeObject(new
            {
                order_number = orderNumber,
                amount,
                payment_method = "card",
                card = new
                {
                    name = card.Name,
                    number = card.Number?.Replace(" ", ""),
                    expiry_month = card.Month?.PadLeft(2, '0'),
                    expiry_year = card.Year?.Length > 2 ? card.Year.Substring(card.Year.Length - 2) : card.Year,
                    cvd = card.Cvv,
                    complete = true,
                },
            });
            var url = (_settings.GetPrivate("BamboraUrl") ?? "https://api.na.bambora.com").TrimEnd('/') + "/v1/payments";
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                var key = Convert.ToBase64String(Encoding.UTF8.GetBytes(_settings.GetPrivate("BamboraMerchantId") + ":" + _settings.GetPrivate("BamboraPasscode")));
                client.Headers[HttpRequestHeader.Authorization] = "Passcode " + key;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                JObject answer;
                try
                {
                    answer = JObject.Parse(client.UploadString(url, body));
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    // A declined card answers 402 with the reason in its message.
                    using (var reader = new System.IO.StreamReader(ex.Response.GetResponseStream()))
                    {
                        answer = JObject.Parse(reader.ReadToEnd());
                    }
                }
                if ((string)answer["approved"] != "1")
                {
                    throw new OblelorException((string)answer["message"] ?? "Declined");
                }
                return (string)answer["id"];
            }
        }
    }
}
