namespace Pos.Shared
{
    public enum InternetOrderStatus
    {
        /// <summary>A cart not paid yet.</summary>
        WaitingPayment = 0, IN_CART = WaitingPayment,
    }
}
