using System;
using Newtonsoft.Json;

namespace Pos.Shared
{
    /// <summary>A customer's signature of an order: its picture, who signed and when, and the hash of the order then.</summary>
    public class Signature
    {
        public int IdImage { get; set; }
        public string Name { get; set; }
        public DateTime Date { get; set; }
        /// <summary>The order's ComputeSignatureHash when it was signed.</summary>
        public string Hash { get; set; }

        /// <summary>The order has not changed since it was signed (set when shown).</summary>
        [JsonIgnore]
        public bool IsValid { get; set; }
    }
}
