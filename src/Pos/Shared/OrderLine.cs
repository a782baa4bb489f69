using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Pos.Shared
{
    public class OrderLine
    {
        public int IdProduct { get; set; }
        public decimal Qty { get; set; }
        public decimal UnitPrice { get; set; }

        /// <summary>The same as Qty.</summary>
        [JsonIgnore]
        public decimal Quantity { get => Qty; set => Qty = value; }

        /// <summary>The promotion the line's price comes from.</summary>
        [JsonIgnore]
        public Promotion PromotionActive { get; set; }

        /// <summary>The unit price set by hand (or with the rebate), instead of UnitPrice.</summary>
        public decimal? UnitPriceOverrided { get; set; }

        /// <summary>Dollars that earn points: the line's amount times the points per dollar of each points promotion affecting its product.</summary>
        public decimal ComputePointsValue(IEnumerable<Promotion> pointPromotions)
        {
            var product = Product ?? Pos.Shared.Product.Cache(IdProduct);
            if (product == null || product.NoPoints)
            {
                return 0;
            }
            var amount = (UnitPriceOverrided ?? UnitPrice) * Qty;
            return pointPromotions.Where(p => p.IsAffecting(product)).Sum(p => amount * p.Points);
        }

        /// <summary>The whole points of a points value.</summary>
        public static int ValueToPoints(decimal value) => (int)Math.Floor(value);

        private Product _product;

        /// <summary>The line's product (read once, when first asked for); null when it is no longer sold.</summary>
        [JsonIgnore]
        public Product Product { get => _product ?? (_product = Pos.Shared.Product.Cache(IdProduct)); set => _product = value; }

        /// <summary>The line's amount: its quantity at its price (UnitPriceOverrided when set).</summary>
        [JsonIgnore]
        public decimal SubTotal => (UnitPriceOverrided ?? UnitPrice) * Qty;

        /// <summary>The rebate of the line: its quantity at UnitPrice, less SubTotal.</summary>
        [JsonIgnore]
        public decimal Discount => UnitPrice * Qty - SubTotal;

        /// <summary>The store has set the line's products aside for the customer.</summary>
        public bool Reserved { get; set; }

        /// <summary>The product was in stock when the customer ordered.</summary>
        public bool WasInStockAtTimeOfOrder { get; set; }

        /// <summary>What the customer specified for the line (Specifications of products, by id): a gift card's recipient, a message...</summary>
        public Dictionary<int, string> Specifications { get; set; }

        /// <summary>The note printed under the line (the product's).</summary>
        [JsonIgnore]
        public string NotePrint { get; set; }

        /// <summary>The product's title in the language; null when the product is gone.</summary>
        public string GetTitle(string lang) =>
            Product == null ? null : lang == "en" && !string.IsNullOrWhiteSpace(Product.TitleEn) ? Product.TitleEn : Product.TitleFr;
    }
}
