namespace Oblelor.Admin.Api.Reports
{
    /// <summary>The period a report shows when the request gives none.</summary>
    public enum AdminReportDefaultTimeFrame
    {
        Today,
        ThisMonth,
    }
}
