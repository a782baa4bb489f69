using System;
using System.Globalization;
using System.Web;
using Oblelor.Admin.Api.Reports;

namespace WebSite.Admin
{
    public static class AdminReportUtil
    {
        /// <summary>Sends the request, when its query has no "from" and "to", to the same page with the period of the default time frame.</summary>
        public static void RedirectToDefaultDateIfNeeded(HttpContext context, AdminReportDefaultTimeFrame timeFrame)
        {
            var query = context.Request.QueryString;
            if (!string.IsNullOrEmpty(query["from"]) || !string.IsNullOrEmpty(query["to"]))
            {
                return;
            }
            GetDateFromTo(context, out var from, out var to, timeFrame);
            var values = HttpUtility.ParseQueryString(query.ToString());
            values["from"] = from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            values["to"] = to.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            context.Response.Redirect(context.Request.Path + "?" + values, true);
        }

        /// <summary>The day of a yyyy-MM-dd text (as a date field sends it), else of the text in the site's culture.</summary>
        public static DateTime ParseDate(string text) =>
            DateTime.TryParseExact(text?.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.Parse(text).Date;

        /// <summary>
        /// The period of the query's "from" and "to" (yyyy-MM-dd, both days included), else the
        /// default one. "to" comes back as the end of its last day: the start of the next day, or
        /// with endOfDay the last moment of the day itself.
        /// </summary>
        public static void GetDateFromTo(HttpContext context, out DateTime from, out DateTime to, AdminReportDefaultTimeFrame timeFrame = AdminReportDefaultTimeFrame.Today, bool endOfDay = false, bool forIndividualReport = false)
        {
            var today = DateTime.Today;
            DateTime last;
            switch (timeFrame)
            {
                case AdminReportDefaultTimeFrame.ThisMonth:
                    from = new DateTime(today.Year, today.Month, 1);
                    last = from.AddMonths(1).AddDays(-1);
                    break;
                case AdminReportDefaultTimeFrame.LastDay:
                    from = last = today.AddDays(-1);
                    break;
                case AdminReportDefaultTimeFrame.ThisWeek:
                    from = today.AddDays(-((7 + (int)today.DayOfWeek - Pos.Shared.Settings.Current.ReportStartOfWeek) % 7));
                    last = from.AddDays(6);
                    break;
                case AdminReportDefaultTimeFrame.PreviousWeek:
                    from = today.AddDays(-((7 + (int)today.DayOfWeek - Pos.Shared.Settings.Current.ReportStartOfWeek) % 7) - 7);
                    last = from.AddDays(6);
                    break;
                case AdminReportDefaultTimeFrame.LastWeekAndCurrent:
                    from = today.AddDays(-((7 + (int)today.DayOfWeek - Pos.Shared.Settings.Current.ReportStartOfWeek) % 7) - 7);
                    last = today;
                    break;
                case AdminReportDefaultTimeFrame.LastYearAndCurrent:
                    from = new DateTime(today.Year - 1, 1, 1);
                    last = today;
                    break;
                case AdminReportDefaultTimeFrame.Custom:
                    from = DateTime.MinValue;
                    last = DateTime.MaxValue.Date.AddDays(-1);
                    break;
                default:
                    from = last = today;
                    break;
            }
            if (DateTime.TryParseExact(context.Request.QueryString["from"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var asked))
            {
                from = asked;
            }
            if (DateTime.TryParseExact(context.Request.QueryString["to"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out asked))
            {
                last = asked;
            }
            to = endOfDay ? last.AddDays(1).AddTicks(-1) : last.AddDays(1);
        }
    }
}
