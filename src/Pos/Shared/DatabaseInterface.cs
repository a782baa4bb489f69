using System.Collections.Generic;
using System.Linq;
using Oblelor;

namespace Pos.Shared
{
    /// <summary>The stores of the site's database, as the pages ask for them.</summary>
    public static class DatabaseInterface
    {
        private static List<Store> ActiveStores => GlobalDb.DefaultNotNull.Stores.ActiveStores;

        public static bool IsMultipleStore => ActiveStores.Count > 1;

        /// <summary>The stores the admin pages offer to choose from.</summary>
        public static List<Store> StoresWithAccess => ActiveStores;

        public static List<Store> ActiveStoresOnline => ActiveStores.Where(s => s.VisibleOnline).ToList();

        public static IEnumerable<Store> StoresThatCanDelivery(InternetOrder order, DeliveryOption delivery) =>
            ActiveStoresOnline.Where(s => s.Can(delivery));
    }
}
