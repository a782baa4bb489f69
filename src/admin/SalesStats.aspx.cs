/*
 * Builds four chart data strings (day, week, month, year) of net sales for the admin sales
 * statistics page. Page_Load checks the permission and fills the shared _stores and _all fields
 * first, because the helpers read them. GroupBy merges consecutive reports from _all into period
 * buckets. AddStoreHeader writes the column-name row, and AddSalesPerStore writes one row per
 * bucket. Each chart string is these rows joined by commas, without enclosing brackets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using WebSite;

namespace WebSite.Admin
{
    public partial class SalesStatsPage : Page
    {
        /// <summary>
        /// Stores shown as chart columns: every store for users with StoreEdit, otherwise the ones
        /// the session can access.
        /// </summary>
        private List<Oblelor.Store> _stores;
        /// <summary>
        /// Every report from Report.FindAll, read by GroupBy in the order returned.
        /// </summary>
        private List<Report> _all;

        /// <summary>
        /// JavaScript array-literal rows, a header and then one row per bucket, joined by commas.
        /// </summary>
        protected string ChartDataDay { get; private set; }
        protected string ChartDataWeek { get; private set; }
        protected string ChartDataMonth { get; private set; }
        protected string ChartDataYear { get; private set; }

        private Oblelor.IDatabase Db { get => Oblelor.GlobalDb.DefaultNotNull; }

        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Pos.Shared.Permission.ReportSales);

            if (SessionVariable.HasPermission(Pos.Shared.Permission.StoreEdit))
            {
                _stores = Db.Stores.Find().ToList();
            }
            else
            {
                _stores = Pos.Shared.DatabaseInterface.StoresWithAccess.ToList();
            }

            var data = _all = Report.FindAll();
            List<string> textResult = new List<string>();

            // Keeps the last 61 reports; with 100 reports, RemoveRange(0, 39) leaves 61.
            int dayCount = 61;
            List<Report> stats = data.ToList();
            if (stats.Count > dayCount)
                stats.RemoveRange(0, stats.Count - dayCount);
            AddStoreHeader(textResult);
            AddSalesPerStore(textResult, stats, date => date.ToShortDateString());
            ChartDataDay = String.Join(",", textResult);

            //WEEKS
            DateTime startDate = DateTime.Today.AddDays(-364);
            // The setting is cast to .NET's DayOfWeek, where 0 is Sunday; a new weekly bucket
            // starts at each report on that weekday.
            DayOfWeek startOfWeek = (DayOfWeek)Pos.Shared.Settings.Current.ReportStartOfWeek;
            stats = GroupBy(startDate, date => date.DayOfWeek == startOfWeek);
            textResult = new List<string>();
            AddStoreHeader(textResult);
            AddSalesPerStore(textResult, stats, date => date.ToShortDateString());
            ChartDataWeek = String.Join(",", textResult);

            //Month
            startDate = DateTime.Today;
            // For example, on 15 March, AddDays(-14) gives 1 March, and AddMonths(-12) gives 1
            // March of the previous year, so the buckets cover thirteen months including the
            // current one.
            startDate = startDate.AddDays(-(DateTime.Today.Day - 1));
            startDate = startDate.AddMonths(-12);
            stats = GroupBy(startDate, date => date.Day == 1);
            textResult = new List<string>();
            AddStoreHeader(textResult);
            AddSalesPerStore(textResult, stats, date => date.ToString("yyyy MMM"));
            ChartDataMonth = String.Join(",", textResult);

            //Year
            startDate = _all.FirstOrDefault()?.DateStart ?? DateTime.Today;
            // With no reports, the start is today and GroupBy returns nothing.
            stats = GroupBy(startDate, date => date.DayOfYear == 1);
            textResult = new List<string>();
            AddStoreHeader(textResult);
            AddSalesPerStore(textResult, stats, date => date.Year.ToString());
            ChartDataYear = String.Join(",", textResult);
        }

        /// <summary>
        /// Group stat by date using the condition. If the condition is satisfied, new stats bucket created 
        /// with the right start date.
        /// This method works only if the combined stats is from the same branche id or access are all access.
        /// </summary>
        /// <param name="minDate">The minimum date required</param>
        /// <param name="conditionChangeBucket">The condition to changed the bucket group</param>
        private List<Report> GroupBy (DateTime minDate, Func<DateTime, bool> conditionChangeBucket)
        {
            Report currentCombined = null;
            List<Report> result = new List<Report>();
            foreach (Report s in _all)
            {
                //Filter to old value
                if (s.DateStart < minDate) continue;

                // The first report on or after minDate always opens a bucket, so the first bucket
                // can start mid-period, such as on any weekday for the weekly chart.
                if (conditionChangeBucket(s.DateStart) || currentCombined == null)
                {
                    if (currentCombined != null) result.Add(currentCombined);

                    // The bucket starts from Clone of this report, and later reports in the same
                    // period are merged into it with Add.
                    currentCombined = Pos.Shared.Util.Clone(s);
                    continue;
                }

                currentCombined.Add (s);
            }

            // Flushes the last open bucket, which the loop never adds itself.
            if (currentCombined != null) result.Add(currentCombined);

            return result;
        }

        private void AddStoreHeader(ICollection<string> finalData)
        {
            string header = "['Date', ";
            // With several stores, the header is Date, a total column and each store name escaped
            // for a JavaScript string. Otherwise it is just Date and one sales column.
            if (_stores.Count > 1)
            {
                header += "'Magasins', " + String.Join(",", _stores.Select(s => "'" + HttpUtility.JavaScriptStringEncode(s.Name) + "'")) + "]";
            }
            else
            {
                header += "'Vente']";
            }
            finalData.Add(header);
        }

        private void AddSalesPerStore(ICollection<string> textResult, IEnumerable<Report> data, Func<DateTime, string> functionFormatDate)
        {
            // With full access, the total comes from the all-stores report; otherwise it is the
            // sum over _stores, so stores at 100.5 and 20 give 120.50.
            bool allStores = SessionVariable.HasAccessToAllStores || SessionVariable.HasPermission(Pos.Shared.Permission.StoreEdit);
            foreach (Report saleStats in data)
            {
                var total = allStores
                    ? saleStats.GetReportForAllStores().NetSales
                    : _stores.Sum(store => saleStats.GetReportForStore(store.Id).NetSales);
                // One store gives date and total only, matching the two-column header. Several
                // stores add each store's net sales in _stores order, matching the header names.
                if (_stores.Count == 1)
                {
                    // Amounts are written with a point as the decimal separator, as javascript
                    // reads them, whatever the culture.
                    textResult.Add($"['{functionFormatDate(saleStats.DateStart)}', {total.ToString("f2", CultureInfo.InvariantCulture)}]");
                }
                else
                {
                    textResult.Add($"['{functionFormatDate(saleStats.DateStart)}', {total.ToString("f2", CultureInfo.InvariantCulture)}, {String.Join(",", _stores.Select(store => saleStats.GetReportForStore(store.Id).NetSales.ToString("f2", CultureInfo.InvariantCulture)))} ]");
                }
            }
        }
    }
}
