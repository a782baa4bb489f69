namespace Pos.Shared
{
    /// <summary>What a store sold of a product: the quantity and the amount before taxes.</summary>
    public class SalePerStoreAndProduct
    {
        public int IdStore { get; set; }
        public int IdProduct { get; set; }
        public decimal Qty { get; set; }
        public decimal Total { get; set; }
    }
}
