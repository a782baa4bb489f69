using System;

namespace Oblelor.Admin.Api.Reports
{
    /// <summary>The sales a SalesSummary adds up: made from DateFrom until DateTo (included), at those stores (all for none).</summary>
    public class SalesSummaryRequest
    {
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public int[] IdStores { get; set; }
    }
}
