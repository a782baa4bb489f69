using System.Collections.Generic;
using Pos.Shared;

namespace Oblelor.Controllers.PaymentPage
{
    /// <summary>What the payment page's script shows, or where the page sends the customer instead.</summary>
    public class PaymentPageViewModel
    {
        public string RedirectUrl { get; set; }
        /// <summary>Why the payment sent was not taken (a declined card, an unknown gift card...).</summary>
        public string Error { get; set; }
        public InternetOrder Order { get; set; }
        public decimal TotalToPaid => Order?.TotalToPaid ?? 0;
        public List<PaymentModeOption> PaymentModes { get; set; }
        public List<GiftCard> GiftCards => Order?.GiftCards;
        /// <summary>How to pay by Interac transfer, when the settings offer it.</summary>
        public string InteracTransferMessage { get; set; }
    }
}
