using Pos.Shared;

namespace Oblelor.Controllers.PaymentPage
{
    /// <summary>The payment the payment page's script sends: the mode chosen, the card when the mode takes one, or a gift card to apply.</summary>
    public class PaymentMethodAndCard
    {
        public PaymentMethod Method { get; set; }
        public Gateway.CreditCard Card { get; set; }
        public string GiftCardNumber { get; set; }
    }
}
