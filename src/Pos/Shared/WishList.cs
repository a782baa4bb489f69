using System;
using System.Collections.Generic;
using System.Linq;
using Oblelor;

namespace Pos.Shared
{
    /// <summary>A customer's wish list (gift list): the products of Customer.Wishlist, each with the date it was bought for them.</summary>
    public class WishList
    {
        public List<WishListItem> Items { get; set; } = new List<WishListItem>();

        /// <summary>The wish list of the customer; empty for none.</summary>
        public static WishList GetWishList(int idCustomer)
        {
            var customer = GlobalDb.DefaultNotNull.Customers.Get(idCustomer);
            return new WishList
            {
                Items = (customer?.Wishlist ?? new Dictionary<int, DateTime>()).Select(i => new WishListItem { IdProduct = i.Key, DatePurchased = i.Value }).ToList(),
            };
        }

        /// <summary>
        /// Takes off every customer's list the products that no longer exist; a list left empty is deleted (with its
        /// code). Returns how many lists were deleted.
        /// </summary>
        public static int CleanupList()
        {
            var products = new HashSet<int>(GlobalDb.DefaultNotNull.Products.Find().Select(p => p.Id));
            var deleted = 0;
            foreach (var customer in GlobalDb.DefaultNotNull.Customers.Find().Where(c => c.Wishlist != null))
            {
                var gone = customer.Wishlist.Keys.Where(id => !products.Contains(id)).ToList();
                gone.ForEach(id => customer.Wishlist.Remove(id));
                if (customer.Wishlist.Count == 0)
                {
                    customer.Wishlist = null;
                    customer.WishListCode = null;
                    deleted++;
                }
                if (gone.Count > 0 || customer.Wishlist == null)
                {
                    customer.Save();
                }
            }
            return deleted;
        }

        /// <summary>Takes the product off the customer's list.</summary>
        public static void Remove(int idCustomer, int idProduct)
        {
            var customer = GlobalDb.DefaultNotNull.Customers.Get(idCustomer);
            if (customer?.Wishlist != null && customer.Wishlist.Remove(idProduct))
            {
                customer.Save();
            }
        }
    }
}
