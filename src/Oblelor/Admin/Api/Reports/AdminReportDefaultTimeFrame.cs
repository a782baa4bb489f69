namespace Oblelor.Admin.Api.Reports
{
    /// <summary>The period a report shows when the request gives none; a second spelling of a period is an alias of its value.</summary>
    public enum AdminReportDefaultTimeFrame
    {
        Today,
        ThisMonth, Month = ThisMonth,
        /// <summary>Yesterday.</summary>
        LastDay, FromYesterday = LastDay,
        /// <summary>The current week, from its first day (setting ReportStartOfWeek).</summary>
        ThisWeek, Week = ThisWeek,
        /// <summary>The whole week before the current one.</summary>
        PreviousWeek,
        /// <summary>From the start of last week to today.</summary>
        LastWeekAndCurrent,
        /// <summary>From the first of January of last year to today.</summary>
        LastYearAndCurrent,
        /// <summary>No default: from is DateTime.MinValue and to DateTime.MaxValue.</summary>
        Custom, Last24hours = Custom,
    }
}
