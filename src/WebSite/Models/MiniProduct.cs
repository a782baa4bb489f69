using System.Collections.Generic;
using Pos.Shared;

namespace WebSite.Models
{
    /// <summary>A variant of a grouped product, for the variant chooser's script.</summary>
    public class MiniProduct
    {
        public int Id;
        public string Title;
        public string Url;
        public string UrlImage;
        public int[] Photos;
        public decimal InStock;
        public bool CanBeAddedToCart;
        public bool CannotBeShipped;
        /// <summary>The customer gives the amount (a gift card).</summary>
        public bool IsRequiredAmount;
        /// <summary>Pre-ordered or soon available.</summary>
        public bool Soon;
        public decimal Price;
        /// <summary>The price with the order's promotion, when it differs.</summary>
        public decimal? PriceDiscount;
        public List<Specification> Specifications;
        /// <summary>The first value of each attribute, by attribute id.</summary>
        public Dictionary<int, ushort> Attrib;
        public Dictionary<int, HashSet<ushort>> Attribs;
    }
}
