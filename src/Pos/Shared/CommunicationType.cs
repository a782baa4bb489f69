/*
 * Numbers the shop's automatic e-mails by type.
 */
namespace Pos.Shared
{
    /// <summary>The automatic e-mails of the shop (admin/CommunicationPage.aspx: chk{n} for type n).</summary>
    public enum CommunicationType
    {
        /// <summary>
        /// The numbers are set by hand and skip some values. Outside code refers to a type by its
        /// number, so renumbering a name would change which e-mail that number means.
        /// </summary>
        None = 0,
        EmailWaitingForValidationRegistrationProcessed = 1,
        ConfirmationOfRegistration = 2,
        EmailLinkOnExpireryToResetPassword = 3,
        TransactionReceivedByCustomer = 4,
        TransactionCommitedAtTheStore = 5,
        ShipperdStatusChange = 6,
        InternetOrderStatusChanged = 7,
        EmailWhenAskedJoinMailingList = 12,
        EmailWhenAskedLeaveMailingList = 13,
        CreditRequestToAdmin = 14,
        WhenMailChimpSubscribe = 15,
        SupplierCommand = 16,
        SupplierInventoryAndSalesEmail = 17,
        SecurityDepositWebLinkForCreditCard = 23,
    }
}
