public partial class ForgotPasswordPage
{
    protected global::System.Web.UI.WebControls.TextBox txtPasswordRecovery;

    protected global::System.Web.UI.WebControls.Button cmdLostPassword;
}
