namespace WebSite
{
    /// <summary>The period a Report covers (the query's "type" of admin/ReportPage.aspx).</summary>
    public enum ReportType
    {
        Day = 0, Weekday = Day,
        Week = 1,
        Month = 2,
        Year = 3,
        /// <summary>From one day to another, as chosen.</summary>
        Range = 4,
    }
}
