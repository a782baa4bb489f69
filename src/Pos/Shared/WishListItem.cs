using System;

namespace Pos.Shared
{
    public class WishListItem
    {
        public int IdProduct { get; set; }
        /// <summary>When someone bought it for the list's owner; DateTime.MinValue until then.</summary>
        public DateTime DatePurchased { get; set; }
    }
}
