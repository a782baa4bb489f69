namespace WebSite.Admin.report
{
    public partial class PerformanceWeb
    {
        protected ucDateRangePicker ucDateRangePicker;
    }
}
