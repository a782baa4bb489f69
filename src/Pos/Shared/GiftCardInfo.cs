namespace Pos.Shared
{
    /// <summary>A gift card and what is left on it.</summary>
    public class GiftCardInfo
    {
        public string Number { get; set; }
        public decimal Balance { get; set; }
    }
}
