namespace Oblelor
{
    /// <summary>The unit a product sold in bulk is measured in (Product.Unit); the spellings the pages use are aliases of one value.</summary>
    public enum BulkUnit
    {
        None = 0, Unknown = None, Original = None,
        Kilogram = 1, Kg = Kilogram,
        Gram = 2,
        /// <summary>A number of units (a case of 12).</summary>
        Units = 3, Quantity = Units, Unit = Units,
    }
}
