namespace Pos.Shared
{
    /// <summary>A gift card applied to an order.</summary>
    public class GiftCard
    {
        public string Number { get; set; }
        public decimal Amount { get; set; }
    }
}
