using System.Collections.Generic;

namespace Pos.Shared
{
    /// <summary>What a transaction holds besides its amounts: its supplier, the deposit it used, its promo codes, its signature.</summary>
    public class TransactionExt
    {
        /// <summary>The supplier (category) of a supplier order, a return or a cost change.</summary>
        public int IdSupplier { get; set; }
        /// <summary>The reservation's security deposit that paid part of the sale.</summary>
        public decimal SecurityDepositUsed { get; set; }
        /// <summary>The gift cards and the security deposits the sale sold (its lines), set by Transaction.EnsureExtCalculated.</summary>
        public decimal GiftCardSold { get; set; }
        public decimal SecurityDepositSold { get; set; }
        public List<string> PromoCodes { get; set; }
        public Signature Signature { get; set; }
        /// <summary>The score the customer gave the sale; null when not scored.</summary>
        public float? Score { get; set; }
    }
}
