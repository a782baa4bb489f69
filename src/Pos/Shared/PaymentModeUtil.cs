namespace Pos.Shared
{
    public static class PaymentModeUtil
    {
        /// <summary>The name of the payment method named so (an order's PaymentMode); the text itself when it names none.</summary>
        public static string ToString(string mode) =>
            System.Enum.TryParse(mode, true, out PaymentMethod method) ? ToString(method) : mode;

        /// <summary>The name of the payment method as the reports show it.</summary>
        public static string ToString(PaymentMethod method)
        {
            switch (method)
            {
                case PaymentMethod.Cash: return "Comptant";
                case PaymentMethod.Cheque: return "Chèque";
                case PaymentMethod.Debit: return "Débit";
                case PaymentMethod.CreditCardVisa: return "Visa";
                case PaymentMethod.CreditCardMasterCard: return "MasterCard";
                case PaymentMethod.CreditCardAmex: return "American Express";
                case PaymentMethod.GiftCard: return "Carte cadeau";
                case PaymentMethod.PayPal: return "PayPal";
                case PaymentMethod.InteracTransfer: return "Virement Interac";
                case PaymentMethod.CreditAndDebitNote: return "Note de crédit";
                default: return method.ToString();
            }
        }
    }
}
