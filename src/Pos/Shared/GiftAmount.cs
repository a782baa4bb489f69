namespace Pos.Shared
{
    /// <summary>The amount a transaction took from one gift card.</summary>
    public class GiftAmount
    {
        public string Number { get; set; }
        public decimal Amount { get; set; }
    }
}
