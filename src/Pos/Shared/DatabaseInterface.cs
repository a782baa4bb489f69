using System.Collections.Generic;
using System.Linq;
using Oblelor;

namespace Pos.Shared
{
    /// <summary>The stores, products and promotions of the site's database.</summary>
    public static class DatabaseInterface
    {
        private static List<Store> ActiveStores => GlobalDb.DefaultNotNull.Stores.ActiveStores;

        /// <summary>A gift card's number: "amis" and 8 digits (the cards of the loyalty program), or 8 to 19 digits.</summary>
        public const string GiftCardPattern = @"^(amis\d{8}|\d{8,19})$";

        public static bool IsMultipleStore => ActiveStores.Count > 1;

        /// <summary>The stores the admin pages offer to choose from: those the signed-in employee sees (all of them for anyone else).</summary>
        public static List<Store> StoresWithAccess =>
            System.Web.HttpContext.Current != null && WebSite.SessionVariable.CurrentEmployee is Employee employee ? ActiveStores.Where(s => employee.HasAccessToStore(s.Id)).ToList() : ActiveStores;

        public static List<Store> ActiveStoresOnline => ActiveStores.Where(s => s.VisibleOnline).ToList();

        /// <summary>The stores online the order sees: its own when the customer picked one, else all; all for no order.</summary>
        public static IEnumerable<Store> GetActiveStoresOnline(InternetOrder order = null) =>
            order != null && order.IdStore != 0 && Pos.Shared.Settings.Current.PickStoreEnable
                ? ActiveStoresOnline.Where(s => s.Id == order.IdStore)
                : ActiveStoresOnline;

        /// <summary>The variants of the group (products of that GroupByKey) shown online, or all of them; null for no key.</summary>
        public static List<Product> GetGroupOf(string groupByKey, bool evenNotOnline = false) =>
            string.IsNullOrWhiteSpace(groupByKey) ? null
                : Product.All().Where(p => string.Equals(p.GroupByKey, groupByKey, System.StringComparison.OrdinalIgnoreCase) && (evenNotOnline || p.CanBeViewOnline)).ToList();

        /// <summary>The variants shown online of the group whose key reads so in an address (Product.UriKey).</summary>
        public static List<Product> GetGroupOfFromUri(string uriKey) =>
            Product.All().Where(p => !string.IsNullOrWhiteSpace(p.GroupByKey) && p.CanBeViewOnline && Product.UriKey(p.GroupByKey) == Product.UriKey(uriKey)).ToList();

        /// <summary>The store's name; empty for none.</summary>
        public static string GetStoreName(int idStore) => GlobalDb.DefaultNotNull.Stores.Cache(idStore)?.Name ?? "";

        public static Product LoadProduct(int idProduct) => Product.Cache(idProduct);

        public static IEnumerable<Store> StoresThatCanDelivery(InternetOrder order, DeliveryOption delivery) =>
            ActiveStoresOnline.Where(s => s.Can(delivery));

        public static Promotion GetPromotion(int id) => Promotion.Cache(id);

        public static List<Promotion> GetPromotions() => Promotion.FindAll();

        /// <summary>A promotion gives loyalty points.</summary>
        public static bool HasPoint => Promotion.FilterByPoints(GetPromotions()).Any();
    }
}
