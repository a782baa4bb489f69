namespace Oblelor
{
    /// <summary>The unit a product sold in bulk is measured in (Product.Unit); the spellings the pages use are aliases of one value.</summary>
    public enum BulkUnit
    {
        None = 0,
        Kilogram = 1, Kg = Kilogram,
    }
}
