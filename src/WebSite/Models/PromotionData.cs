/*
 * Copies the promotion fields that the listing script needs into a flat object.
 */
using Pos.Shared;

namespace WebSite.Models
{
    /// <summary>A promotion as the listing's script shows it (_promotions).</summary>
    public class PromotionData
    {
        public PromotionData(Promotion promotion)
        {
            Id = promotion.Id;
            Description = promotion.Description;
            DescriptionShort = promotion.DescriptionShort;
            IdImage = promotion.IdImage;
            ImageUrl = Product.GetUrlPicture(promotion.IdImage, promotion.Description, -1);
            Url = promotion.Url;
            // ValidTo stays null for a permanent promotion, and for one whose end date was never
            // set (the default DateTime).
            if (!promotion.IsPermanent && promotion.InfoValidTo != default(System.DateTime))
            {
                ValidTo = UtilWeb.DateToString(promotion.InfoValidTo);
            }
        }

        public int Id;
        public string Description;
        public string DescriptionShort;
        public int IdImage;
        public string ImageUrl;
        /// <summary>The listing of its products.</summary>
        public string Url;
        public string ValidTo;
    }
}
