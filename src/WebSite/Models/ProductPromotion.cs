using Pos.Shared;

namespace WebSite.Models
{
    /// <summary>The promotion of a product, with the product's price under it, for the page's script.</summary>
    public class ProductPromotion
    {
        public ProductPromotion(Promotion promotion)
        {
            Id = promotion.Id;
            DescriptionShort = promotion.DescriptionShort;
            Description = promotion.Description;
            if (!promotion.IsPermanent && promotion.InfoValidTo != default(System.DateTime))
            {
                ValidTo = UtilWeb.DateToString(promotion.InfoValidTo);
            }
        }

        public int Id;
        public string DescriptionShort;
        public string Description;
        /// <summary>Its last day; null when it has no end.</summary>
        public string ValidTo;
        /// <summary>The product's price with the promotion.</summary>
        public decimal Price;
    }
}
