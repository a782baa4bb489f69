using System.Collections.Generic;
using Newtonsoft.Json;

namespace Pos.Shared
{
    /// <summary>A way the shop ships (private setting TransportSchedules, a JSON list).</summary>
    public class TransportSchedule
    {
        /// <summary>Ships by mail or carrier.</summary>
        public bool ShippedCanBe { get; set; }
        /// <summary>Delivers locally.</summary>
        public bool CanShippedLocal { get; set; }

        public static List<TransportSchedule> All =>
            JsonConvert.DeserializeObject<List<TransportSchedule>>(Settings.Current.GetPrivate("TransportSchedules") ?? "[]");

        public static List<TransportSchedule> Find() => All;

        /// <summary>The ways a sale reaches its customer at this shop: at the counter, online, picked up, and shipped or delivered when a schedule does it.</summary>
        public static List<Oblelor.DeliveryOption> GetDeliveryOptions(Oblelor.IDatabase db)
        {
            var schedules = Find();
            var options = new List<Oblelor.DeliveryOption> { Oblelor.DeliveryOption.ForceCounter, Oblelor.DeliveryOption.Online, Oblelor.DeliveryOption.PICKUP };
            if (schedules.Exists(s => s.ShippedCanBe)) options.Add(Oblelor.DeliveryOption.SHIPPING);
            if (schedules.Exists(s => s.CanShippedLocal)) options.Add(Oblelor.DeliveryOption.Delivery);
            return options;
        }
    }
}
