namespace Oblelor
{
    public static class BulkUnitExtensions
    {
        /// <summary>The unit as a quantity's text reads it: kg, g, unité; empty for none.</summary>
        public static string ToText(this BulkUnit unit) => unit == BulkUnit.Kilogram ? "kg" : unit == BulkUnit.Gram ? "g" : unit == BulkUnit.Quantity ? "unité" : "";
    }
}
