namespace Oblelor
{
    public static class BulkUnitExtensions
    {
        /// <summary>The unit as a quantity's text reads it: kg; empty for none.</summary>
        public static string ToText(this BulkUnit unit) => unit == BulkUnit.Kilogram ? "kg" : "";
    }
}
