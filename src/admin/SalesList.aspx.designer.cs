namespace WebSite.Admin
{
    public partial class SalesList
    {
        protected ucDateRangePicker ucDateRangePicker1;
    }
}
