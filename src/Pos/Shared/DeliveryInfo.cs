using Oblelor;

namespace Pos.Shared
{
    /// <summary>How an order reaches the customer, as the printed order tells it.</summary>
    public class DeliveryInfo
    {
        public DeliveryInfo(DeliveryOption option, int pickupNip = 0)
        {
            DeliveryOption = option;
            PickupNip = pickupNip;
        }

        public DeliveryOption DeliveryOption { get; }

        /// <summary>The code the customer gives to pick the order up; 0 for none.</summary>
        public int PickupNip { get; }

        /// <summary>The name of the delivery in the current language.</summary>
        public string Text
        {
            get
            {
                switch (DeliveryOption)
                {
                    case DeliveryOption.SHIPPING: return Translation.GetText("DeliveryShipping", "Livraison par la poste");
                    case DeliveryOption.PICKUP: return Translation.GetText("PickupInStore", "Ramassage en magasin");
                    case DeliveryOption.DROP_AGENCY: return Translation.GetText("DeliveryDropAgency", "Livraison à un point de dépôt");
                    case DeliveryOption.Online: return Translation.GetText("DeliveryOnline", "En ligne");
                    case DeliveryOption.Delivery: return Translation.GetText("DeliveryLocal", "Livraison locale");
                    default: return Translation.GetText("DeliveryCounter", "Au comptoir");
                }
            }
        }
    }
}
