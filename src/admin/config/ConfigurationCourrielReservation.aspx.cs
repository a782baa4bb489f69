/*
 * Admin page for reservation email settings. After a settings-update permission check, it
 * registers eight translation keys on the page: a preparation message and a ready message for each
 * of four fulfilment modes.
 */
using System;
using Pos.Shared;
using Pos.Resources;
using Oblelor;
using WebSite;

namespace WebSite.Admin.config
{
    public class ConfigurationCourrielReservation : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.SettingsUpdate);
            
            // The keys come in preparation/ready pairs, one pair per mode: in-store pickup, ship
            // by mail, local delivery and drop location. Adding a mode means adding both of its
            // keys here.
            Pos.Shared.Translation.AddToPage(this, "ReservationStatePreparationInStorePickupMsg");
            Pos.Shared.Translation.AddToPage(this, "ReservationStateReadyInStorePickupMsg");
            Pos.Shared.Translation.AddToPage(this, "ReservationStatePreparationShipByMailMsg");
            Pos.Shared.Translation.AddToPage(this, "ReservationStateReadyShipByMailMsg");
            Pos.Shared.Translation.AddToPage(this, "ReservationStatePreparationLocalDeliveryMsg");
            Pos.Shared.Translation.AddToPage(this, "ReservationStateReadyLocalDeliveryMsg");
            Pos.Shared.Translation.AddToPage(this, "ReservationStatePreparationDropLocationMsg");
            Pos.Shared.Translation.AddToPage(this, "ReservationStateReadyDropLocationMsg");
        }
    }
}
