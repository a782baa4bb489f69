public partial class fr_Confirmation
{
    protected global::System.Web.UI.WebControls.Label lblLastOrderConfirmation;
}
