namespace Pos.Shared
{
    /// <summary>A quantity of a product sold at one unit price (a line of the point of sale's sales report).</summary>
    public class ProductQtyValue
    {
        public int IdProduct { get; set; }
        public int Qty { get; set; }
        public decimal Value { get; set; }
    }
}
