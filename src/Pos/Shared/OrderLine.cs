using Newtonsoft.Json;

namespace Pos.Shared
{
    public class OrderLine
    {
        public int IdProduct { get; set; }
        public decimal Qty { get; set; }
        public decimal UnitPrice { get; set; }

        /// <summary>The line's product; null when it is no longer sold.</summary>
        [JsonIgnore]
        public Product Product { get; set; }
    }
}
