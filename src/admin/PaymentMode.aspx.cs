/*
 * Builds a report of receipt sales, taxes and shipping split by payment method over the chosen
 * date range, and passes it to page script as _SummaryByPaymentMethod. Each receipt is divided
 * among its payment methods in proportion to the amount each one paid. A security deposit refunded
 * on a receipt is added to the sales of the methods that paid the customer's earlier deposit
 * receipt.
 */
namespace WebSite.Admin
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.UI.WebControls;
    using Oblelor.Admin.Api.Reports;
    using Newtonsoft.Json;
    using Pos.Shared;
    using Oblelor.Database;
    using System.Web.UI;

    public partial class PaymentMode : AdminPage
    {
        DateTime _dateStart;
        DateTime _dateTo;

        protected ucDateRangePicker ucDateRangePicker;

        /// <summary>
        /// One report row, whose money fields add up the prorated shares from every receipt paid
        /// with that method.
        /// </summary>
        public class PaymentMethodTaxes
        {
            public PaymentMethod PaymentMethod;
            public string Name;
            public decimal TotalSales;
            public decimal Tax1;
            public decimal Tax2;
            public decimal Transport;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.ReportsPOSPaymentMode);

            // Reads the date range from the request, defaulting to today.
            AdminReportUtil.GetDateFromTo(Context, out _dateStart, out _dateTo, AdminReportDefaultTimeFrame.Today, false);

            var transactions = Transaction.FindByDate(_dateStart, _dateTo, TransactionType.Receipt, null);
            Dictionary<PaymentMethod, PaymentMethodTaxes> dbResult = new Dictionary<PaymentMethod, PaymentMethodTaxes>();

            foreach (Transaction receipt in transactions)
            {
                foreach (PaymentMethod method in receipt.Payment.Methods())
                {
                    // Gives this method's share of the receipt. For example, a receipt of 100 paid
                    // 60 by card and 40 in cash gives 0.6 and 0.4, so card receives 60 of sales
                    // and 60% of each tax and of shipping.
                    decimal ratio = Util.SafeDivision(receipt.Payment.Get(method), receipt.Total);

                    PaymentMethodTaxes ptax;

                    if (!dbResult.TryGetValue(method, out ptax))
                    {
                        ptax = new PaymentMethodTaxes() { PaymentMethod = method, Name = PaymentModeUtil.ToString(method) };
                        dbResult[method] = ptax;
                    }

                    ptax.TotalSales += ratio * receipt.Total;
                    ptax.Tax1 += ratio * receipt.Tax1;
                    ptax.Tax2 += ratio * receipt.Tax2;
                    ptax.Transport += ratio * receipt.ShippingCost;
                }

                receipt.LoadLines();
                // dep adds up the negated unit prices of negative DepotSecurite lines, so one line
                // at -50 gives 50; quantity is not used.
                decimal dep = receipt.Lines.Where(l => l.ProductCode == "DepotSecurite" && l.UnitPrice < decimal.Zero).Sum(l => -l.UnitPrice);

                if (dep != decimal.Zero)
                {
                    var deposits = Transaction.Find(0, null, null, decimal.Zero, decimal.Zero, null, DateTime.MinValue, receipt.DateCreated, receipt.IdCustomer, TransactionType.Receipt, 1, TransactionSearchOptions.None, null, 0, null);

                    // The deposit is credited only when the search returns exactly one receipt;
                    // otherwise it is left out of the report.
                    if(deposits.Count == 1)
                    {
                        var foundDeposit = deposits[0];

                        foreach (PaymentMethod method in foundDeposit.Payment.Methods())
                        {
                            // The deposit is split in the proportions of the deposit receipt, so a
                            // deposit paid fully by card adds all 50 to card sales.
                            decimal ratio = Util.SafeDivision(foundDeposit.Payment.Get(method), foundDeposit.Total);

                            PaymentMethodTaxes ptax;

                            if (!dbResult.TryGetValue(method, out ptax))
                            {
                                ptax = new PaymentMethodTaxes() { PaymentMethod = method, Name = PaymentModeUtil.ToString(method) };
                                dbResult[method] = ptax;
                            }

                            // The refunded deposit paid that part of the sale; the taxes and shipping are counted above.
                            ptax.TotalSales += ratio * dep;
                        }
                    }
                }
            }

            UtilWeb.RegisterJavascriptVariable(this, "_SummaryByPaymentMethod", dbResult.Values);
        }
    }
}
