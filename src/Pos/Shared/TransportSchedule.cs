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
    }
}
