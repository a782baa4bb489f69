namespace Oblelor
{
    /// <summary>How an order reaches the customer.</summary>
    public enum DeliveryOption
    {
        SHIPPING = 0,
        PICKUP = 1, Pickup = PICKUP, BoutiqueEnLigne = PICKUP,
        /// <summary>Shipped to a drop location of a carrier's agency.</summary>
        DROP_AGENCY = 2,
        /// <summary>Nothing to deliver: a sale at the counter.</summary>
        NONE = 3,
    }
}
