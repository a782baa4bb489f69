using System;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Pos.Shared;

namespace WebSite
{
    /// <summary>
    /// Braintree, PayPal's gateway: the client token of the PayPal button, asked of the gateway's API
    /// (private setting BraintreeUrl, else Braintree's sandbox or production by PayPalApiPassword)
    /// for the merchant BraintreeMerchantId with the keys BraintreePublicKey and PayPalApiPassword.
    /// </summary>
    public static class BrainTreeWrapper
    {
        public static string GetClientToken(InternetOrder order)
        {
            var settings = Settings.Current;
            var sandbox = settings.PayPalApiPassword.Contains("$sandbox$");
            var url = settings.GetPrivate("BraintreeUrl") ?? (sandbox ? "https://api.sandbox.braintreegateway.com" : "https://api.braintreegateway.com");
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                var keys = settings.GetPrivate("BraintreePublicKey") + ":" + settings.PayPalApiPassword.Replace("$sandbox$", "");
                client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(keys));
                client.Headers[HttpRequestHeader.ContentType] = "application/xml";
                client.Headers[HttpRequestHeader.Accept] = "application/xml";
                client.Headers["X-ApiVersion"] = "6";
                var answer = client.UploadString($"{url.TrimEnd('/')}/merchants/{settings.GetPrivate("BraintreeMerchantId")}/client_token",
                    "<client-token><version type=\"integer\">2</version></client-token>");
                return XDocument.Parse(answer).Root.Element("value").Value;
            }
        }
    }
}
