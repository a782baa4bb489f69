namespace Pos.Shared
{
    /// <summary>How a customer pays (keys of Payments.Amounts).</summary>
    public enum PaymentMethod
    {
        None = 0,
        Cash = 1,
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
        /// <summary>The change given back.</summary>
        Change = 14,
        /// <summary>Money refunded by bank transfer.</summary>
        BankTransfertOut = 15,
        /// <summary>A gift card used on the web site.</summary>
        Online_GiftCard = 16,
        /// <summary>A security deposit paid on the web site.</summary>
        Online_SecurityDeposit = 17,
        /// <summary>A card at a terminal that doesn't tell debit from credit.</summary>
        DebitOrCredit = 18,
        /// <summary>Paid with loyalty points (the transaction's AmountPayWithPoints).</summary>
        PointReward = 19,
        /// <summary>The rounding of a cash total to 5 cents.</summary>
        Rounding = 20,
        CreditAndDebitNote = 21,
    }
}
