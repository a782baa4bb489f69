using System.Linq;
using Pos.Shared;

namespace Oblelor.Admin.Api.Reports
{
    /// <summary>The sales of a period added up from the transactions as they are now (the saved sales reports are not read).</summary>
    public class SalesSummary
    {
        public int NbSales { get; set; }
        public decimal NetSales { get; set; }

        public static SalesSummary Get(SalesSummaryRequest request)
        {
            var to = request.DateTo == System.DateTime.MaxValue ? request.DateTo : request.DateTo.AddTicks(1);
            var sales = Transaction.Find(0, request.IdStores, null, 0, 0, null, request.DateFrom, to, 0, TransactionType.Sales, 0, TransactionSearchOptions.None);
            return new SalesSummary { NbSales = sales.Count, NetSales = sales.Sum(t => t.NetSales) };
        }
    }
}
