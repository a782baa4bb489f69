using Pos.Shared;

namespace WebSite
{
    /// <summary>The pages of the online cart, in the current language.</summary>
    public static class OnlineCart
    {
        public static string GetCartUrl() => $"/{Translation.Lang}/POS_Sommaire.aspx";

        public static string GetPaymentPage() => $"/{Translation.Lang}/paymentPage.aspx";

        public static string GetConfirmationUrl(InternetOrder order) =>
            $"/{Translation.Lang}/Confirmation.aspx" + (order == null ? "" : "?id=" + order.Id);
    }
}
