namespace WebSite.Admin
{
    public partial class SalesByBrandDetailed
    {
        protected global::System.Web.UI.WebControls.DropDownList lstStore;

        protected ucDateRangePicker ucDateRangePicker;
    }
}
