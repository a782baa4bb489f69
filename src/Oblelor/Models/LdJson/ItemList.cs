/*
 * Serializes to a schema.org ItemList in JSON-LD, with its products under itemListElement.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Oblelor.Models.LdJson
{
    /// <summary>schema.org ItemList of products, for search engines.</summary>
    public class ItemList
    {
        /// <summary>
        /// The @ names need JsonProperty, since a C# name cannot start with @.
        /// </summary>
        [JsonProperty("@context")]
        public string context = "https://schema.org";
        [JsonProperty("@type")]
        public string type = "ItemList";
        [JsonProperty("itemListElement")]
        public List<WebSite.Models.LdJson.Product> List = new List<WebSite.Models.LdJson.Product>();
    }
}
