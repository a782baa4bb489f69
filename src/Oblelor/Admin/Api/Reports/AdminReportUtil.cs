using System;
using System.Globalization;
using System.Web;

namespace Oblelor.Admin.Api.Reports
{
    public static class AdminReportUtil
    {
        /// <summary>
        /// The period of the query's "from" and "to" (yyyy-MM-dd), else the default one. With
        /// endOfDay, "to" is the last moment of its day rather than its start.
        /// </summary>
        public static void GetDateFromTo(HttpContext context, out DateTime from, out DateTime to, AdminReportDefaultTimeFrame timeFrame, bool endOfDay = false)
        {
            var today = DateTime.Today;
            from = timeFrame == AdminReportDefaultTimeFrame.ThisMonth ? new DateTime(today.Year, today.Month, 1) : today;
            to = timeFrame == AdminReportDefaultTimeFrame.ThisMonth ? from.AddMonths(1).AddDays(-1) : today;
            if (DateTime.TryParseExact(context.Request.QueryString["from"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var asked))
            {
                from = asked;
            }
            if (DateTime.TryParseExact(context.Request.QueryString["to"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out asked))
            {
                to = asked;
            }
            if (endOfDay)
            {
                to = to.Date.AddDays(1).AddTicks(-1);
            }
        }
    }
}
