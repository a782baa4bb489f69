public partial class fr_Account
{
    protected global::System.Web.UI.WebControls.CheckBox chkNewsletter;
    protected global::WebSite.uc.ucIdentification ucIdentification;
    protected global::System.Web.UI.WebControls.Label lblNoReservations;
    protected global::System.Web.UI.WebControls.Label lblNoCompletedOrders;
}
