using Newtonsoft.Json;

namespace WebSite.Models.LdJson
{
    /// <summary>schema.org Offer: the price of a product and whether it is in stock.</summary>
    public class Offer
    {
        [JsonProperty("@type")]
        public string type = "Offer";
        public string url;
        public decimal price;
        public string priceCurrency = "CAD";
        public string availability;
    }
}
