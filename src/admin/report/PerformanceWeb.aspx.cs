/*
 * Builds a per-store web-performance summary for a date range and hands it to client script. After
 * the permission check and a possible redirect to a default range, one entry per active store is
 * created and indexed by store id. Invoices in the range are then folded into their store's
 * totals, and punches in the range add worked hours. The filled list, the planned reservation
 * setting and the delivery options are registered as JavaScript variables for the page to render.
 */
using Oblelor;
using Oblelor.Admin.Api.Reports;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WebSite.Admin.report
{
    public partial class PerformanceWeb : System.Web.UI.Page
    {
        /// <summary>
        /// Serialized whole to the page; From and To echo the range the figures cover.
        /// </summary>
        public class PerformanceWebData
        {
            public DateTime From;
            public DateTime To;
            public List<PerformanceWebDataPerStore> PerformanceWebPerStore;
        }

        /// <summary>
        /// Totals for one store. Counters start at zero, and the per-option dictionaries stay null
        /// until a matching invoice with Ext appears.
        /// </summary>
        public class PerformanceWebDataPerStore
        {
            public int IdStore;
            public string StoreName;
            public decimal SalesInStore;
            public decimal SalesOnline;
            public Dictionary<DeliveryOption, decimal> SalesInStorePerDeliveryOption;
            public Dictionary<DeliveryOption, decimal> SalesOnlinePerDeliveryOption;
            public decimal ShippingFees;
            public int NbItemsSold;
            public int NbInvoices;
            public float ScoreTotal;
            public int NbScore;
            /// <summary>
            /// Average score per scored invoice; for example, a ScoreTotal of 18 over an NbScore of
            /// 4 gives 4.5.
            /// </summary>
            public float RatioDay { get { return Util.SafeDivision(ScoreTotal, NbScore); } }
            public int NbInvoiceShipped;
            public float NbHours;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.FullReport);
            AdminReportUtil.RedirectToDefaultDateIfNeeded(
                Context,
                AdminReportDefaultTimeFrame.Today);

            DateTime from;
            DateTime to;
            AdminReportUtil.GetDateFromTo(
                Context,
                out from,
                out to,
                AdminReportDefaultTimeFrame.Today,
                forIndividualReport: true);

            var db = GlobalDb.DefaultNotNull;
            var data = new PerformanceWebData();
            data.From = from;
            data.To = to;
            data.PerformanceWebPerStore = new List<PerformanceWebDataPerStore>();
            // Holds the same objects as the list, so totals added through this index appear in the
            // serialized data. Store ids not in it belong to stores that are not active, and their
            // invoices and punches are skipped.
            var dataPerStore = new Dictionary<int, PerformanceWebDataPerStore>();

            foreach (var store in db.Stores.ActiveStores)
            {
                var show = new PerformanceWebDataPerStore();
                show.IdStore = store.Id;
                show.StoreName = store.Name;
                data.PerformanceWebPerStore.Add(show);
                dataPerStore[show.IdStore] = show;
            }


            foreach (var transaction in Transaction.FindByDate(from, to, TransactionType.Invoice, null))
            {
                PerformanceWebDataPerStore performanceWebDataPerStore;
                if (!dataPerStore.TryGetValue(transaction.IdStore, out performanceWebDataPerStore))
                    continue;

                // Called before Ext and its Score are read below.
                transaction.EnsureExtCalculated();

                // An invoice without an option is assigned Online if it came from the web and
                // ForceCounter otherwise, so every sale falls under a concrete key. This changes
                // the in-memory transaction.
                if (transaction.DeliveryOption == DeliveryOption.None)
                {
                    if (transaction.IsWeb)
                        transaction.DeliveryOption = DeliveryOption.Online;
                    else
                        transaction.DeliveryOption = DeliveryOption.ForceCounter;
                }

                var deliveryOption = transaction.DeliveryOption;

                // web sales vs in store sales
                if (transaction.IsWeb)
                {
                    performanceWebDataPerStore.SalesOnline += transaction.SubTotalItemNoGiftCardNoSecurityDeposit;

                    // Only invoices with Ext feed the per-option breakdown, so its values can sum
                    // to less than SalesOnline; the same holds for in-store sales.
                    if (transaction.Ext != null)
                    {
                        if (performanceWebDataPerStore.SalesOnlinePerDeliveryOption == null)
                            performanceWebDataPerStore.SalesOnlinePerDeliveryOption = new Dictionary<DeliveryOption, decimal>();
                        performanceWebDataPerStore.SalesOnlinePerDeliveryOption.AddToDictionary(deliveryOption, transaction.SubTotalItemNoGiftCardNoSecurityDeposit);
                    }
                }
                else
                {
                    performanceWebDataPerStore.SalesInStore += transaction.SubTotalItemNoGiftCardNoSecurityDeposit;

                    if (transaction.Ext != null)
                    {
                        if (performanceWebDataPerStore.SalesInStorePerDeliveryOption == null)
                            performanceWebDataPerStore.SalesInStorePerDeliveryOption = new Dictionary<DeliveryOption, decimal>();
                        performanceWebDataPerStore.SalesInStorePerDeliveryOption.AddToDictionary(deliveryOption, transaction.SubTotalItemNoGiftCardNoSecurityDeposit);
                    }
                }

                performanceWebDataPerStore.ShippingFees += transaction.ShippingCost;
                performanceWebDataPerStore.NbItemsSold += transaction.NbItems;
                // Deposit-only invoices still add sales, fees and items but are not counted as
                // invoices.
                if (!transaction.IsSecurityDepositOnly)
                    performanceWebDataPerStore.NbInvoices++;

                // Only Delivery and Shipping count as shipped; Online and ForceCounter do not.
                if (deliveryOption == DeliveryOption.Delivery || deliveryOption == DeliveryOption.Shipping)
                    performanceWebDataPerStore.NbInvoiceShipped++;

                if (transaction.Ext?.Score != null)
                {
                    performanceWebDataPerStore.ScoreTotal += transaction.Ext.Score.Value;
                    performanceWebDataPerStore.NbScore++;
                }
            }

            // filter punch per store
            {
                var db2 = GlobalDb.DefaultNotNull;
                // Ids of employees whose punches are disabled. Their punches, like admin-task
                // punches, add no hours.
                var employeePunchDontCount = db2.Employees.Find().Where(emp => emp.IsPunchDisable).Select(emp => emp.Id).ToHashSet();

                foreach (var punch in db2.Punchs.FindByDate(from, to).Where(p => !p.IsAdminTask && !employeePunchDontCount.Contains(p.IdEmployee)))
                {
                    PerformanceWebDataPerStore performanceWebDataPerStore;
                    if (!dataPerStore.TryGetValue(punch.IdStore, out performanceWebDataPerStore))
                        continue;
                    // Worked time is summed as fractional hours; for example, a punch of 7 h 30
                    // adds 7.5.
                    performanceWebDataPerStore.NbHours += (float)punch.TimeWorked.TotalHours;
                }
            }

            UtilWeb.RegisterJavascriptVariable(this, "_PerformanceWebData", data);
            UtilWeb.RegisterJavascriptVariable(this, "_ReservationDatePlanned", Settings.Current.ReservationDatePlanned);

            // Each delivery option from the transport schedule is wrapped in DeliveryOptionExt
            // before serialization.
            UtilWeb.RegisterJavascriptVariable(this, "_DeliveryOptions", TransportSchedule.GetDeliveryOptions(db).Select(d => new DeliveryOptionExt(d)));
        }
    }
}
