using System.Collections.Generic;
using System.Linq;
using Oblelor;
using Pos.Shared;

namespace WebSite.Models
{
    /// <summary>A product as the pages' scripts show it (cards, product page, suggestions).</summary>
    public class ProductApi
    {
        /// <param name="withStock">Tell whether it is in stock and can be added to the cart.</param>
        /// <param name="promotion">The promotion to show; the order's best one for the product when null.</param>
        /// <param name="isStar">Shown among the favourite products.</param>
        public ProductApi(Product product, string lang, InternetOrder order, bool withStock = false, Promotion promotion = null, bool isStar = false)
        {
            Id = product.Id;
            Code = product.Code;
            Title = product.TitleWeb;
            Url = product.GetUrl(lang);
            UrlImage = product.PictureUrlThumbnail;
            Price = product.Price;
            if (product.PriceMax > product.Price)
            {
                PriceMax = product.PriceMax;
            }
            Brand = product.CategoryBrand?.Title;
            IsCombine = product.IsCombine;
            IsEvent = product.Type == ProductType.Event;
            IsPreOrder = product.IsPreOrder;
            if (IsEvent || IsPreOrder)
            {
                AvailableAt = UtilWeb.DateToString(product.AvailableAt);
            }
            IsNew = product.IsNewProduct();
            CannotBeShipped = product.CannotBeShipped;
            IsRequiredAmount = product.IsGiftCard;
            IsStar = isStar;
            promotion = promotion ?? order?.GetBestPromotion(product).SinglePromo;
            if (promotion != null)
            {
                Promo = new ProductPromotion(promotion) { Price = product.Price - promotion.RebateAmount(product) };
            }
            if (withStock)
            {
                InStock = product.IsInStock(order);
                CanBeAddedToCart = product.CanBeAddedToCart(order);
            }
        }

        public int Id;
        public string Code;
        public string Title;
        public string Url;
        public string UrlImage;
        public decimal Price;
        /// <summary>The highest price of the variants, when above Price.</summary>
        public decimal? PriceMax;
        public string Brand;
        public ProductPromotion Promo;
        public bool IsCombine;
        public bool IsEvent;
        public bool IsPreOrder;
        /// <summary>The date of the event or of the arrival of a pre-ordered product.</summary>
        public string AvailableAt;
        public bool IsNew;
        public bool IsStar;
        public bool CannotBeShipped;
        /// <summary>The customer gives the amount (a gift card).</summary>
        public bool IsRequiredAmount;
        public bool? InStock;
        public bool? CanBeAddedToCart;

        /// <summary>The specifications the customer gives when ordering the product (a gift card's names and message).</summary>
        public static List<Specification> ProductSpecificationToList(Product product) =>
            (product.Specifications ?? new List<int>()).Select(id => GlobalDb.DefaultNotNull.Specifications.Get(id)).Where(s => s != null).ToList();
    }
}
