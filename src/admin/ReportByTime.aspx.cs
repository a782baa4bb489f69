/*
 * Builds a back-office report of payment transactions grouped by weekday and 30-minute slot,
 * written as an HTML table plus one Google Charts bar chart per weekday. Page_Load reads the
 * store, date range and view mode from the query string and redirects until the range covers whole
 * weeks. It then loads non-web payments, can narrow them to selected product categories, and adds
 * up customer counts and sales per slot. RoundTime floors each time to its slot, so the column
 * list and the per-day lookups share the same keys.
 */
using Oblelor.Admin.Api.Reports;
using Db = Pos.Shared.DatabaseInterface;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebSite;
using System.Globalization;
using System.Linq.Expressions;
using System.Data.SqlClient;

namespace WebSite.Admin
{
    public class ReportByTime : AdminPage
    {
        /// <summary>
        /// Slot width in minutes; RoundTime hard-codes the same width in ticks, so changing this
        /// alone would leave the columns and the buckets out of step.
        /// </summary>
        const int GroupByMinutes = 30;
        /// <summary>
        /// HTML built by Page_Load: the chart markup followed by the table.
        /// </summary>
        protected string Result;
        protected DropDownList lstStore;
        protected RadioButton radSalesPerHours;
        protected RadioButton radSalesTotal;
        protected ucDateRangePicker ucDateRangePicker1;

        /// <summary>
        /// This page calculates the number of people and the sales by X minutes.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.BackOffice);

            lstStore.Visible = DatabaseInterface.IsMultipleStore;
            // The first item has no numeric value, so it is the all-stores entry; an idStore of 0
            // is later treated as "no store filter".
            lstStore.Items.Add("Tous les magasins");
            foreach (Oblelor.Store store in Db.Stores.ActiveStores)
            {
                lstStore.Items.Add(new ListItem(store.Name, store.Id.ToString()));
            }
            lstStore.SelectedValue = Request.QueryString["store"];
            int idStore = Util.StrToInt(lstStore.SelectedValue);
            //We verify that from and to parameter are well passed 
            DateTime from, to;
            AdminReportUtil.GetDateFromTo(Context, out from, out to, AdminReportDefaultTimeFrame.Last24hours);
            // With no usable range, this redirects to the 84 days (12 weeks) ending yesterday;
            // Response.Redirect(string) ends the request, so the code below only runs on a request
            // that carries dates.
            if (from == DateTime.MinValue)
            {
                to = DateTime.Today;
                from = to.AddDays(-84);
                //Redirect for situation where we need to fill date range
                //Same as reports 
                Response.Redirect("ReportByTime.aspx?from=" + from.ToString("yyyy-MM-dd") + "&to=" + to.AddDays(-1).ToString("yyyy-MM-dd"));
            }      

            // Example: a 10-day span gives 10 % 7 = 3, so from moves back 7 - 3 = 4 days, making
            // 14 days (2 whole weeks).
            int nbDaysMod = (int)((to - from).TotalDays) % 7;
            //If we don't have total weeks we move the start date back
            if (nbDaysMod != 0)
            {
                from = from.AddDays(-(7 - nbDaysMod));
                UserMessage.AddMessage(MsgCategory.Information, "Le nombre de jour doit être un nombre de semaine complete. La date de départ a été changé pour le " + from.ToString("D", new CultureInfo("fr-CA")));
                // The redirect carries to minus one day, the same form as the first redirect, so
                // the next request rebuilds the same end date.
                Response.Redirect("ReportByTime.aspx?from=" + from.ToString("yyyy-MM-dd") + "&to=" + to.AddDays(-1).ToString("yyyy-MM-dd"));
                
            }

            // Any viewTotal value other than "true" selects the per-slot average view.
            radSalesPerHours.Checked = Request.QueryString["viewTotal"] != "true";
            radSalesTotal.Checked = !radSalesPerHours.Checked;

            // nbWeeks is a whole number here because the redirect above forces the span to a
            // multiple of 7 days.
            int nbWeeks = (int)(to - from).TotalDays / 7;

            var t = Transaction.FindByDate(from, to, TransactionType.Payment, idStore == 0 ? null : new List<int> { idStore})
                .Where(tx => !tx.IsWeb);
                
            // Each kept transaction loses its lines outside the chosen categories, and its Total
            // is replaced with the sum of the remaining SubTotals; a transaction with no matching
            // line is dropped entirely, and so is any line without a product.
            if(this.ucDateRangePicker1.CategoriesSelected.Count>0)
            {
                //Find all the transactions that contain lines with the selected product categories
                //  Only the lines with the right product category are kept
                //  and the total of the transaction is recalculated with them.
                var categoryFilter = this.ucDateRangePicker1.CategoriesSelected;
                List<Pos.Shared.Transaction> trxFilteredByCategory = new List<Pos.Shared.Transaction>();
                foreach (var trx in t)
                {
                    trx.LoadLines();
                    trx.Lines = trx.Lines.Where(
                        l => {
                            var prod = l.Product;
                            if (prod == null) return false;

                            bool success = prod.IdCategoriesComplete.Intersect(categoryFilter).Any() ? true : false;

                            if (success)
                                return true;
                            return false;
                        }

                        ).ToList();
                    if (trx.Lines.Any())
                    {
                        //recalculate total:
                        trx.Total = trx.Lines.Sum(l => l.SubTotal);
                        trxFilteredByCategory.Add(trx);
                    }
                }
                t = trxFilteredByCategory;
            }

            if (!t.Any())
            {
                UserMessage.AddMessage(MsgCategory.Warning, "Aucune transactions");
                return;
            }

            decimal unitSalesDivisor = 1;
            string salesName = "Ventes";
            string customerName = "Clients";
           if(radSalesPerHours.Checked) 
            {
                salesName = string.Format("Vente par {0} minutes", GroupByMinutes);
                customerName = string.Format("Nombre de client par {0} minutes", GroupByMinutes);
                // In the per-slot view, counts and sales are divided by the number of weeks,
                // giving the average for one occurrence of that weekday; in the total view the
                // divisor stays 1.
                unitSalesDivisor = nbWeeks;
            }

            StringBuilder chartScript = new StringBuilder();
            
            StringBuilder result = new StringBuilder("<table class='report-in-number'><tr><td></td>");

            //To calulate 30 minutes interval per 30 we add all time in a list sorted
            List<TimeSpan> intervals = new List<TimeSpan>();
            // The column range runs from the earliest to the latest rounded time of day over all
            // days. Example: 08:47 and 21:10 give slots 08:30 through 21:00, 26 columns.
            TimeSpan minInterval = RoundTime(t.Min(tx => tx.DateCreated.TimeOfDay));
            TimeSpan maxInterval = RoundTime(t.Max(tx => tx.DateCreated.TimeOfDay));

            // Both ends are multiples of 30 minutes and min ≤ max, so stepping by GroupByMinutes
            // reaches max exactly and the != test ends the loop; max itself is added after it.
            for (; minInterval != maxInterval; minInterval = minInterval.Add(TimeSpan.FromMinutes(GroupByMinutes)))
            {
                intervals.Add(minInterval);
            }
            //Put the last one on the list.
            intervals.Add(maxInterval);

            foreach (TimeSpan interval in intervals)
            {
                result.Append("<th title='de " + interval.ToString(@"hh\:mm") + " à " + interval.Add(TimeSpan.FromMinutes(GroupByMinutes)).ToString(@"hh\:mm") + "'>" + interval.ToString(@"hh\:mm") + "</th>");
            }
            result.Append("</tr>");
            
            CultureInfo ci = new CultureInfo("fr-CA");
            // Days come out ordered by DayOfWeek, so Sunday first; weekdays with no transactions
            // get no row and no chart.
            foreach (var day in t.GroupBy(tx => tx.DateCreated.DayOfWeek, tx => tx).OrderBy(day => day.Key))
            {
                chartScript.Append("<div class=day>");
                string dayName = ci.DateTimeFormat.GetDayName(day.Key);
                decimal total = day.Sum(a => a.Total);
                chartScript.AppendLine("<h1>" + dayName + ": " + Util.AmountToCurrency(total, true, false) + " (moyenne: " + (total / nbWeeks).ToString( "n2") + "$)</h1>");
                // day.Key formats as the enum name, for example "Monday", which makes the div id
                // and the drawChart function name unique for each weekday.
                chartScript.Append(string.Format("<div id='chart{0}'></div>", day.Key));
                chartScript.Append(string.Format(@" <script type='text/javascript'>
      google.charts.setOnLoadCallback(drawChart{0});
      function drawChart{1}() {{
        var data = google.visualization.arrayToDataTable([
          ['Heures', '{2}', '{3}'],", day.Key, day.Key, customerName, salesName));
                
                //Calculate the header
                result.Append(string.Format(@"<tr><th class='day-of-week' colspan={0}>{1}</th></tr>", intervals.Count + 1, dayName));

                int count = 0;
                var groupByHalfHours = day.ToLookup(tx => RoundTime(tx.DateCreated.TimeOfDay));

                result.Append("<tr><td>Client:<br>Vente:</td>");
                
                foreach (var halfHour in intervals)
                {
                    if (count++ != 0)
                        chartScript.Append(',');

                    // A slot with no transactions in the lookup gives an empty array, so it shows
                    // zero customers and zero sales rather than being skipped.
                    var trx = groupByHalfHours[halfHour].ToArray();
                    decimal uc = Math.Round(trx.Length / unitSalesDivisor, 2);
                    // Negative slot totals, for example from refunds, are clamped to zero before
                    // the weekly averaging.
                    decimal unitSales =Math.Round( Math.Max(0, trx.Sum(tx => tx.Total)) /unitSalesDivisor, 2);

                    chartScript.Append(string.Format("['{0}',{1},{2}]", halfHour.ToString(@"hh\:mm"), uc, unitSales));

                    result.Append("<td><div class=c>" + Util.AmountToStringSmart(uc, true) + "</div><div class=s>" + Util.AmountToStringSmart(unitSales, true) + "</div></td>");
                }
                result.Append("</tr>");
                // Braces are doubled because this JavaScript passes through string.Format; the
                // single-brace placeholders fill the axis labels and the chart div id.
                chartScript.Append(string.Format(@"]);
		var chartAreaHeight = data.getNumberOfRows() * 30;
		var chartHeight = chartAreaHeight + 80;

		var formatter = new google.visualization.NumberFormat( {{prefix: '$', negativeColor: 'red', negativeParens: true}});
		formatter.format(data, 0); // Apply formatter to second column
		var options = {{
			width:'90%',
			legend: {{ position: 'none' }},
			bars: 'vertical',
			series: {{
				0: {{ axis: 'nb' }}, 
				1: {{ axis: 'total' }}
			}},
			axes: {{
				x: {{
				  nb: {{side: 'top', label: 'Nombre de clients par {0} minutes'}}, // Bottom x-axis.
				  total: {{label: 'Ventes par {1} minutes'}} // Top x-axis.
				}}
			  }}
		}};

	var chart = new google.charts.Bar(document.getElementById('chart{2}'));
   	 chart.draw(data,options);
      }}
    </script>", GroupByMinutes, GroupByMinutes, day.Key));
                chartScript.Append("</div>");
            }
            result.Append("</table>");
            this.Result = chartScript.ToString() + result.ToString();
            
        }
        /// <summary>
        /// Floors a time of day to the start of its 30-minute slot, for example 14:47:10 to
        /// 14:30:00.
        /// </summary>
        private TimeSpan RoundTime(TimeSpan timeOfTheDay)
        {
            // Round down to 30 minutes (18000000000 ticks)
            return new TimeSpan(timeOfTheDay.Ticks - timeOfTheDay.Ticks % 18000000000);
        }
    }
}
