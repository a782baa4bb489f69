using System.Collections.Generic;
using System.Linq;

namespace Pos.Shared
{
    /// <summary>How a transaction was paid: the amount of each payment method, and the gift cards used.</summary>
    public class Payments
    {
        public Dictionary<PaymentMethod, decimal> Amounts { get; set; } = new Dictionary<PaymentMethod, decimal>();
        public List<GiftAmount> GiftCards { get; set; }
        /// <summary>The gift cards the transaction sold, to activate with their amount.</summary>
        public List<GiftAmount> GiftToActivate { get; set; }
        /// <summary>Loyalty stamps given as payment.</summary>
        public int Stamps { get; set; }
        /// <summary>The card payments the gateway or the terminal approved, with their receipts.</summary>
        public List<ApprovedTransaction> ApprovedTransactions { get; set; }

        public decimal Total => Amounts.Values.Sum();

        /// <summary>The methods that paid something.</summary>
        public IEnumerable<PaymentMethod> Methods() => Amounts.Where(a => a.Value != 0).Select(a => a.Key);

        public decimal Get(PaymentMethod method) => Amounts.TryGetValue(method, out var amount) ? amount : 0;

        public void Set(PaymentMethod method, decimal amount) => Amounts[method] = amount;

        public void Add(PaymentMethod method, decimal amount) => Amounts[method] = Get(method) + amount;
    }
}
