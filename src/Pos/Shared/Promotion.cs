using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Oblelor;
using Oblelor.Database;

namespace Pos.Shared
{
    /// <summary>
    /// A promotion (table Promotions): a rebate of Percentage on the products it names (IdProducts) and
    /// on those of its categories or brands (IdCategories), from InfoValidFrom to InfoValidTo (no end when
    /// IsPermanent). With QtyMin above 1 it applies to a group of products bought together; with Points
    /// it gives that many loyalty points per dollar instead of a rebate.
    /// </summary>
    public class Promotion : StandardObject
    {
        private static readonly DatabaseWithNotification<Promotion> _table = new DatabaseWithNotification<Promotion>("Promotions", null);

        /// <summary>How the home page shows the promotion.</summary>
        public enum PromotionTemplate
        {
            Default = 0,
            Disabled = 1,
        }

        public string Description { get; set; }
        public string DescriptionShort { get; set; }

        /// <summary>The promotion of the products sold at their liquidation price.</summary>
        public bool IsLiquidation { get; set; }
        /// <summary>A sale (rebate) listed with the discounts.</summary>
        public bool IsDiscount { get; set; }
        /// <summary>Without end date.</summary>
        public bool IsPermanent { get; set; }

        public decimal Percentage { get; set; }
        /// <summary>Loyalty points per dollar of the products it affects; 0 for a rebate.</summary>
        public decimal Points { get; set; }
        /// <summary>Quantity of its products to buy together for the rebate (a group promotion above 1).</summary>
        public int QtyMin { get; set; }

        public DateTime InfoValidFrom { get; set; }
        public DateTime InfoValidTo { get; set; }

        public HashSet<int> IdProducts { get; set; } = new HashSet<int>();
        /// <summary>Categories and brands whose products it affects.</summary>
        public HashSet<int> IdCategories { get; set; } = new HashSet<int>();

        /// <summary>Only for orders holding this code; for everyone when empty.</summary>
        public string PromoCode { get; set; }
        public bool NotVisibleOnline { get; set; }
        /// <summary>Its picture (table images); 0 for none.</summary>
        public int IdImage { get; set; }
        public PromotionTemplate Template { get; set; }

        /// <summary>The "no promotion" one, id -1.</summary>
        private static readonly Promotion None = new Promotion { Id = -1 };

        [JsonIgnore]
        public bool IsGroup => QtyMin > 1;

        public bool IsExpired() => !IsPermanent && InfoValidTo != default(DateTime) && InfoValidTo < DateTime.Now;

        public bool IsFuture() => InfoValidFrom > DateTime.Now;

        /// <summary>Offered on the web site to this order (its code given when it has one); its dates aside.</summary>
        public bool IsVisibleOnline(InternetOrder order) =>
            !NotVisibleOnline && (string.IsNullOrWhiteSpace(PromoCode) || (order?.PromoCodes?.Contains(PromoCode, StringComparer.OrdinalIgnoreCase) ?? false));

        /// <summary>The product is one of its products, or in one of its categories or brands.</summary>
        public bool IsAffecting(Product product)
        {
            if (product == null || (product.NoDiscount && Points == 0))
            {
                return false;
            }
            return IdProducts.Contains(product.Id) || (IdCategories.Count > 0 && (IdCategories.Contains(product.IdCategoryBrand) || IdCategories.Overlaps(product.IdCategoriesComplete)));
        }

        /// <summary>The rebate on one of the product at its price, to the cent; 0 when it doesn't affect it.</summary>
        public decimal RebateAmount(Product product) =>
            Points != 0 || !IsAffecting(product) ? 0 : Math.Round(product.Price * Percentage / 100, 2, MidpointRounding.AwayFromZero);

        public void Save()
        {
            _table.Upsert(this);
            HttpContext.Current?.Items.Remove("Promotion.FindAll");
        }

        /// <summary>All the promotions, read once per request.</summary>
        public static List<Promotion> FindAll()
        {
            var items = HttpContext.Current?.Items;
            if (items?["Promotion.FindAll"] is List<Promotion> cached)
            {
                return cached;
            }
            var list = _table.Find();
            if (items != null)
            {
                items["Promotion.FindAll"] = list;
            }
            return list;
        }

        /// <summary>The promotion of the given id, read once per request; -1 gives the "no promotion" one.</summary>
        public static Promotion Cache(int id) => id == -1 ? None : _table.Cache(id);

        /// <summary>The promotions running now that the order is offered online.</summary>
        public static IEnumerable<Promotion> FilterByContext(IEnumerable<Promotion> promotions, InternetOrder order) =>
            promotions.Where(p => !p.IsExpired() && !p.IsFuture() && p.IsVisibleOnline(order));

        /// <summary>The promotions that give loyalty points.</summary>
        public static IEnumerable<Promotion> FilterByPoints(IEnumerable<Promotion> promotions) => promotions.Where(p => p.Points > 0);

        /// <summary>The promotion's address: the listing of its products.</summary>
        [JsonIgnore]
        public string Url => new ProductListing(GlobalDb.DefaultNotNull) { IdPromotion = Id }.ToUrl();

        /// <summary>The promotion as a block: short description linked to its products, description and end date.</summary>
        public string ToHtml()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("<div class=\"promotion promotion-{0}\">", Id);
            sb.AppendFormat("<h3><a href=\"{0}\">{1}</a></h3>", HttpUtility.HtmlAttributeEncode(Url), HttpUtility.HtmlEncode(DescriptionShort ?? Description));
            if (!string.IsNullOrWhiteSpace(Description))
            {
                sb.AppendFormat("<p>{0}</p>", HttpUtility.HtmlEncode(Description));
            }
            if (!IsPermanent && InfoValidTo != default(DateTime))
            {
                sb.AppendFormat("<p class=\"promotion-until\">{0} {1}</p>", Translation.GetText("PromotionUntil"), UtilWeb.DateToString(InfoValidTo));
            }
            sb.Append("</div>");
            return sb.ToString();
        }

        public static string Render(IEnumerable<Promotion> promotions) => string.Concat(promotions.Select(p => p.ToHtml()));

        /// <summary>Deletes the promotions whose end has passed (IsExpired); returns how many.</summary>
        public static int DeletedExpiredPromotion()
        {
            var expired = _table.Find().Where(p => p.IsExpired()).ToList();
            expired.ForEach(p => _table.Delete(p.Id));
            HttpContext.Current?.Items.Remove("Promotion.FindAll");
            return expired.Count;
        }

        /// <summary>Creates the liquidation promotion when there is none; true when it was created.</summary>
        public static bool AutoCreateLiquidationPromotion()
        {
            if (_table.Find().Any(p => p.IsLiquidation))
            {
                return false;
            }
            _table.Upsert(new Promotion { Description = "Liquidation", IsLiquidation = true });
            return true;
        }
    }
}
