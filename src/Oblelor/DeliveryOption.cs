namespace Oblelor
{
    /// <summary>How an order reaches the customer.</summary>
    public enum DeliveryOption
    {
        SHIPPING = 0, Shipping = SHIPPING,
        PICKUP = 1, Pickup = PICKUP, BoutiqueEnLigne = PICKUP,
        /// <summary>Shipped to a drop location of a carrier's agency.</summary>
        DROP_AGENCY = 2,
        /// <summary>Nothing to deliver: a sale at the counter.</summary>
        NONE = 3, None = NONE,
        /// <summary>Bought on the web site, nothing said of how it reaches the customer.</summary>
        Online = 4,
        /// <summary>Delivered by the store itself, in its area.</summary>
        Delivery = 5,
        /// <summary>Taken at the counter by the customer.</summary>
        ForceCounter = 6,
    }
}
