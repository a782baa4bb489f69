namespace Pos.Shared
{
    public enum InternetOrderStatus
    {
        /// <summary>A cart not paid yet.</summary>
        WaitingPayment = 0, IN_CART = WaitingPayment, Cart = WaitingPayment,
        /// <summary>Paid (or to be paid by the mode chosen) on the web site: a new order, a reservation, for the store to serve.</summary>
        New = 1,
        /// <summary>Served by the store.</summary>
        COMPLETED = 2,
        CANCELED = 3,
        /// <summary>A cart of the store's shipping.</summary>
        SHIPPINGCART = 4,
        /// <summary>Waits for products out of stock.</summary>
        Rupture = 5,
    }
}
