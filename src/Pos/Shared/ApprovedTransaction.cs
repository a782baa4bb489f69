namespace Pos.Shared
{
    /// <summary>A card payment approved by the gateway or the payment terminal.</summary>
    public class ApprovedTransaction
    {
        /// <summary>The receipt the terminal or the gateway gave, as printed.</summary>
        public string RawDataPrint { get; set; }
    }
}
