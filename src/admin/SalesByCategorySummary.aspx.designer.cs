namespace WebSite.Admin
{
    public partial class SalesByCategorySummary
    {
        protected global::System.Web.UI.WebControls.DropDownList lstStore;

        protected ucDateRangePicker ucDateRangePicker;
    }
}
