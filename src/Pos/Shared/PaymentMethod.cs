namespace Pos.Shared
{
    /// <summary>How a customer pays (keys of Payments.Amounts); the spellings the pages use are aliases of one value.</summary>
    public enum PaymentMethod
    {
        None = 0,
        Cash = 1, Comptant = Cash,
        Cheque = 2,
        Debit = 3,
        CreditCardVisa = 4,
        CreditCardMasterCard = 5,
        CreditCardAmex = 6,
        GiftCard = 7,
        PayPal = 8,
        InteracTransfer = 9,
        /// <summary>On the customer's account, paid later (net 30 days).</summary>
        InternalCredit = 10,
        /// <summary>The shop's own methods, named in its texts (admin/Settings).</summary>
        Generic1 = 11,
        Generic2 = 12,
        Hidden1 = 13,
        CreditNote = 21, CreditAndDebitNote = CreditNote,
    }
}
