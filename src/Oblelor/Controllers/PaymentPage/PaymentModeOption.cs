using Pos.Shared;

namespace Oblelor.Controllers.PaymentPage
{
    /// <summary>A payment mode the payment page offers.</summary>
    public class PaymentModeOption
    {
        public PaymentMethod Method { get; set; }
        public string Name { get; set; }
        /// <summary>Paid by a credit card, through the gateway.</summary>
        public bool NeedCard { get; set; }
    }
}
