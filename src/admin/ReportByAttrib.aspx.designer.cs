namespace WebSite.Admin
{
    public partial class ReportByAttrib
    {
        protected global::System.Web.UI.WebControls.DropDownList lstAttrib1;

        protected global::System.Web.UI.WebControls.CheckBox chkGroupByStore;

        protected global::System.Web.UI.WebControls.CheckBox chkGroupByBrand;

        protected global::System.Web.UI.WebControls.CheckBox chkGroupByProductType;

        protected ucDateRangePicker ucDateRangePicker1;
    }
}
