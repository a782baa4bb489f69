using System.Collections.Generic;
using System.Linq;
using Pos.Shared;

namespace Oblelor.Database
{
    public class DatabaseStore : DatabaseWithNotification<Store>
    {
        public DatabaseStore(CommunicationServer server) : base("stores", server)
        {
        }

        public List<Store> ActiveStores => Find().Where(s => s.Enable).ToList();

        /// <summary>The stores of that type.</summary>
        public List<Store> Find(Store.StoreType type) => Find().Where(s => s.Type == type).ToList();

        /// <summary>The store's name; empty for none.</summary>
        public string GetStoreName(int idStore) => Cache(idStore)?.Name ?? "";

        /// <summary>The store's name; the company's name for a store without one.</summary>
        public string StoreNameOrCompanyName(int idStore)
        {
            var name = GetStoreName(idStore);
            return string.IsNullOrWhiteSpace(name) ? Pos.Shared.Settings.Current.Name : name;
        }

        /// <summary>A store online ships by mail.</summary>
        public bool CanShipByMail() => ActiveStores.Any(s => s.VisibleOnline && s.Can(DeliveryOption.SHIPPING));
    }
}
