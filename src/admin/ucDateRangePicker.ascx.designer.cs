namespace WebSite.Admin
{
    public partial class ucDateRangePicker
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divFilterByCategory;

        protected global::System.Web.UI.HtmlControls.HtmlSelect lstCategories;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divFilterBrandOrSupplier;

        protected global::System.Web.UI.HtmlControls.HtmlSelect lstBrands;
    }
}
