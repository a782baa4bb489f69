using System.Collections.Generic;

namespace Oblelor.Models
{
    /// <summary>A label layout printed for the products (table stickers).</summary>
    public class Sticker : StandardObject
    {
        public string Name { get; set; }

        /// <summary>What the label prints, each where the layout puts it.</summary>
        public List<Element> Elements { get; set; }

        public class Element
        {
            public ElementType Type { get; set; }

            /// <summary>On the final price: the rebate is printed with it.</summary>
            public bool DisplayRebate { get; set; }

            public enum ElementType
            {
                /// <summary>The price the customer pays, after the promotions.</summary>
                PriceFinal = 1,
            }
        }
    }
}
