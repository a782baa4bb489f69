namespace Oblelor
{
    /// <summary>The unit a product sold in bulk is measured in (Product.Unit).</summary>
    public enum BulkUnit
    {
        Unknown = 0,
        Kilogram = 1,
        Gram = 2,
        /// <summary>A number of units (a case of 12).</summary>
        Quantity = 3,
    }
}
