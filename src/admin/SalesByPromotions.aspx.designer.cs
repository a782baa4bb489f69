namespace WebSite.Admin
{
    public partial class SalesByPromotions
    {
        protected ucDateRangePicker ucDateRangePicker;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor lnkDownload;
    }
}
