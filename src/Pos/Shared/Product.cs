using Oblelor;

namespace Pos.Shared
{
    public class Product : StandardObject
    {
        public string Code { get; set; }
        public string TitleFr { get; set; }
        public string TitleEn { get; set; }
        public decimal Price { get; set; }
        public ProductStatus Status { get; set; }
        public ProductType Type { get; set; }
        public bool NoDiscount { get; set; }
        public bool NoPoints { get; set; }
        public bool NoFreeShipping { get; set; }
        /// <summary>S: standard taxes, F: federal tax only, Z: no tax.</summary>
        public char TaxCode { get; set; } = Transaction.DefautTax;
        /// <summary>Something shipped, not a service.</summary>
        public bool IsTangible { get; set; } = true;
        /// <summary>Shipping cost of the product; -1: none.</summary>
        public decimal ShippingCost { get; set; }
        public bool NotDisplayWebSite { get; set; }

        public void Save() => GlobalDb.DefaultNotNull.Products.Upsert(this);
    }
}
