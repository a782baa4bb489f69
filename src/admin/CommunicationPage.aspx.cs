/*
 * Shows which automatic communications are enabled, for users with configuration permission. On
 * the first, non-postback request each checkbox is set from the Enable flag of one
 * CommunicationType, and the abandoned-cart delay in hours goes into its text box. GiftCardUrl
 * gives the page a link to the gift certificate product.
 */
using Pos.Shared;
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace WebSite.Admin
{
    public class CommunicationPage : Page
    {
        protected HtmlInputCheckBox chk1;
        protected HtmlInputCheckBox chk2;
        protected HtmlInputCheckBox chk3;
        protected HtmlInputCheckBox chk5;
        protected HtmlInputCheckBox chk4;
        protected HtmlInputCheckBox chk6;
        protected HtmlInputCheckBox Checkbox2;
        protected HtmlInputCheckBox chk12;
        protected TextBox txtAbandonCartFor;
        protected HtmlInputCheckBox chk14;
        protected HtmlInputCheckBox chk13;
        protected HtmlInputCheckBox chk23;

        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.ALLOW_CONFIG);

            // Filling only outside postbacks keeps the values a user has just submitted from being
            // replaced by the stored ones.
            if (!IsPostBack)
            {
                // Checkbox numbers do not follow the type order; for example, chk4 is the
                // transaction received by customer type and chk5 the one committed at the store.
                chk1.Checked = Communication.Select(CommunicationType.EmailWaitingForValidationRegistrationProcessed).Enable;
                chk2.Checked = Communication.Select(CommunicationType.ConfirmationOfRegistration).Enable;
                chk3.Checked = Communication.Select(CommunicationType.EmailLinkOnExpireryToResetPassword).Enable;
                chk4.Checked = Communication.Select(CommunicationType.TransactionReceivedByCustomer).Enable;
                chk5.Checked = Communication.Select(CommunicationType.TransactionCommitedAtTheStore).Enable;
                chk6.Checked = Communication.Select(CommunicationType.ShipperdStatusChange).Enable;
                chk12.Checked = Communication.Select(CommunicationType.EmailWhenAskedJoinMailingList).Enable;
                chk13.Checked = Communication.Select(CommunicationType.EmailWhenAskedLeaveMailingList).Enable;
                chk14.Checked = Communication.Select(CommunicationType.CreditRequestToAdmin).Enable;
                chk23.Checked = Communication.Select(CommunicationType.SecurityDepositWebLinkForCreditCard).Enable;

                txtAbandonCartFor.Text = Settings.Current.AbandonCartNbHours.ToString();
            }
        }

		public string GiftCardUrl
		{
			get
			{
				// Null when no product is cached under that code.
				return Product.Cache("CertificatCadeau")?.GetUrl(null);
            }
		}
	}
}
