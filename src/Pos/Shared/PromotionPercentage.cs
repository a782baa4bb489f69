namespace Pos.Shared
{
    /// <summary>The best promotions of a product for an order: alone, and bought in a group; each with its rebate in percent of the price.</summary>
    public class PromotionPercentage
    {
        public Promotion SinglePromo { get; set; }
        public decimal SinglePercentage { get; set; }
        public Promotion GroupPromo { get; set; }
        public decimal GroupPercentage { get; set; }
    }
}
