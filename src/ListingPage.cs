/*
 * Builds the HTML for one product card in a listing by filling a caller-supplied format template.
 * It first computes the best promotion for the current session order, then assembles fragments for
 * price, brand, images, add-to-cart, promotion, stock, pre-order, new-product and loyalty points.
 * Each optional fragment is null when its template argument is null or its condition fails.
 * Because string.Format renders a null argument as empty text, the template can place every slot
 * unconditionally.
 */
using Pos.Shared;
using System;
using System.Text;
using System.Web;

namespace WebSite
{
    public class ListingPage
    {
        public const int ImageSizeMini = 50;
        public const int ImageSizeListing = 300;

        /// <summary>
        /// A null template returns null before any database or session access. Every other template
        /// argument is optional.
        /// </summary>
        public static string RenderProduct(Product oProduct, string template, string templatePromotion, string templateBo, string templatePreOrder, string templateIsNew, string templatePoints)
        {
            if (template == null)
            {
                return null;
            }

            Oblelor.IDatabase oDb = Oblelor.GlobalDb.DefaultNotNull;
            string sTitle = oProduct.TitleWeb;

            //price
            StringBuilder sb = new StringBuilder();
            // The single promotion's rebate sets the displayed price, even when the group
            // promotion wins below. The winning promotion only drives the promotion banner and the
            // points calculation.
            PromotionPercentage rabais = SessionVariable.CurrentOrder.GetBestPromotion(oProduct);
            Promotion promo = rabais.SinglePromo;
            decimal rebate = 0;
            if (promo != null)
            {
                rebate = promo.RebateAmount(oProduct);
            }
            // A group promotion replaces the single one only when its percentage is strictly
            // higher, so a tie keeps the single promotion.
            if (rabais.GroupPromo != null && rabais.GroupPercentage > rabais.SinglePercentage)
            {
                promo = rabais.GroupPromo;
            }
           
            sb.AppendFormat($"<div itemprop=\"offers\" itemscope itemtype=\"http://schema.org/Offer\"><meta itemprop=\"priceCurrency\" content=\"CAD\" />");
            if (rebate != 0)
            {
                // Example: a price of 20 with a rebate of 5 shows 20 struck through, then 15 as
                // the discounted price. Both amounts are formatted as currency in the current
                // culture.
                sb.AppendFormat("<del class=\"price-original\">{0:c}</del> <span class=\"price-discount\" itemprop=\"price\" value=\"{1}\">{1:c}</span>", oProduct.Price, oProduct.Price - rebate);
            }
            else if (oProduct.Price != 0)
            {
                string price = string.Format("{0:c}", oProduct.Price);
                // When a product has a higher maximum price, the label becomes a range, such as
                // 10.00 followed by a dash and 15.00.
                if (oProduct.PriceMax > oProduct.Price)
                {
                    price += string.Format(" - {0:c}", oProduct.PriceMax);
                }

                sb.AppendFormat("<span itemprop=\"price\" value=\"{0}\">{2} {1}</span>", oProduct.Price, "<span class=cur>CAD</span>", price);
            }

            sb.AppendFormat("</div>");

            string priceHtml = sb.ToString();

            //brand
            string brandHtml = null;
            string brandName = null;
            Category catBrand = oProduct.CategoryBrand;
            // The brand link is built only for an active brand category. It points to a listing
            // URL filtered on that brand.
            if (catBrand != null && catBrand.Active)
            {
                ProductListing listing = new ProductListing(Oblelor.GlobalDb.DefaultNotNull);
                listing.AddBrand(catBrand.Id);
                brandName = catBrand.Title;
                brandHtml = string.Format("<div itemprop=\"brand\" class=\"product-brand\"><a href=\"{1}\">{0}</a></div>", catBrand.Title, listing.ToUrl());
            }

            string url = oProduct.GetUrl();
            sb.Clear();
            sb.AppendFormat("<a href=\"{0}\"><img itemprop=\"image\" class=\"product-image-primary\"  src=\"{1}\" alt=\"{2}\" /></a>", oProduct.GetUrl(), oProduct.GetPictureUrl(ImageSizeListing), HttpUtility.HtmlEncode(oProduct.Title));

            sb.Append("<div class='product-images-small'>");
            StringBuilder imagesSb = new StringBuilder();
            int imageCount = 0;
            // Thumbnails share one counter, so the CSS index keeps increasing from pictures into
            // videos. The picture loop stops after five entries.
            foreach (int idFile in oProduct.PicturesIncludingCategories)
            {
                imagesSb.AppendFormat($@"<img class='product-image-small product-image-index-{imageCount}' alt=""{HttpUtility.HtmlEncode(oProduct.Title)}""
src=""{Product.GetUrlPicture(idFile, oProduct.TitleWeb, ImageSizeMini)}"" data-hi-rez=""{Product.GetUrlPicture(idFile, oProduct.TitleWeb, ImageSizeListing)}"" onclick=""swapImageWithParent(this)""  />");
                imageCount++;
                if (imageCount == 5)
                {
                    break;
                }
            }

            foreach (Video video in oProduct.VideosInherited)
            {
                imagesSb.AppendFormat($@"<img class='product-image-small product-image-index-{imageCount}' alt=""{HttpUtility.HtmlEncode(oProduct.Title)}""
src=""{video.GetThumbmailUrl()}"" onclick=""swapImageWithParent(this)""  />");
                imageCount++;
                if (imageCount == 5)
                {
                    break;
                }
            }

            // With zero or one image, the thumbnail strip is left out, but the empty wrapper div
            // is still emitted.
            if (imageCount > 1)
            {
                sb.Append(imagesSb);
            }

            sb.Append("</div>");

            string images = sb.ToString();

            string sDesc = oProduct.Description;
            // Descriptions longer than 200 characters are cut to their first 200 characters.
            if (sDesc != null && sDesc.Length > 200)
            {
                sDesc = sDesc.Substring(0, 200);
            }

            //add to cart
            StringBuilder sbAdd = new StringBuilder();
            string titleAttributeAddToCart = null;

            sbAdd.Append("<div class=\"product-add-to-cart\" ");
            // Four cases are checked in order. Combined products and zero-price products navigate
            // to the product page. Products that cannot be added call addToCart with a third
            // argument of true. All others call addToCart normally. Only the non-addable case
            // leaves titleAttributeAddToCart null.
            if (oProduct.IsCombine)
            {
                titleAttributeAddToCart = string.Format("title=\"{1}\" onclick=\"document.location='{0}'\"", oProduct.GetUrl(), oProduct.GetTitleNoExtra());
                sbAdd.Append(titleAttributeAddToCart);
            }
            else if (!oProduct.CanBeAddedToCart(SessionVariable.CurrentOrder))
            {
                sbAdd.AppendFormat("title=\"{1}\" onclick=\"addToCart({0}, this, true)\"><div class=\"product-add-to-cart-delay\"></div>", oProduct.Id, InternetOrder.OutOfStockText);
            }
            else if (oProduct.Price == 0) // Detail
            {
                titleAttributeAddToCart = string.Format("title=\"{1}\" onclick=\"document.location='{0}'\"", oProduct.GetUrl(), oProduct.GetInventoryHtmlForAllStores());
                sbAdd.Append(titleAttributeAddToCart);
            }
            else
            {
                titleAttributeAddToCart = string.Format("title=\"{1}\" onclick=\"addToCart({0}, this)\"", oProduct.Id, Translation.GetText("AddToCart") + oProduct.GetInventoryHtmlForAllStores());
                sbAdd.Append(titleAttributeAddToCart);
            }
            sbAdd.Append(">");

            sbAdd.AppendFormat("</div>");
            string addToCartHtml = sbAdd.ToString();

            //promo
            StringBuilder sbPromo = new StringBuilder();
            if (templatePromotion != null && promo != null)
            {
                sbPromo.AppendFormat(templatePromotion, HttpUtility.HtmlEncode(promo.DescriptionShort), HttpUtility.HtmlEncode(promo.Description));
            }
            string cartNotAvailable = null;
            // The sold-out badge appears only when the product is out of stock and the shop
            // setting blocks adding out-of-stock items.
            if (!oProduct.IsInStock(SessionVariable.CurrentOrder) && Settings.Current.PreventAddToCartIfOutOfStock)
            {
                cartNotAvailable = $" <span class=cartNotInStockShort itemprop=\"availability\" content=\"http://schema.org/SoldOut\">{Translation.GetText("CartNotInStockShort")}</span>";
            }
            string back = null;
            string readyIn = null;

            // The pre-order text takes priority over the back-order text. Back-order text is used
            // only for out-of-stock ITEM products whose status is not GRATUIT.
            if (oProduct.IsPreOrder && templatePreOrder != null)
            {
                readyIn = string.Format(templatePreOrder, oProduct.AvailableAt.ToString("d MMM", System.Threading.Thread.CurrentThread.CurrentCulture));
            }
            else if (!oProduct.IsInStock(SessionVariable.CurrentOrder) && oProduct.Type == ProductType.ITEM && oProduct.Status != ProductStatus.GRATUIT)
            {
                back = templateBo;
            }
            string isNewProduct = null;
            if (oProduct.IsNewProduct())
            {
                isNewProduct = templateIsNew;
            }

            string categoryTitle = oDb.Categories.Get(oProduct.IdCategoryDefault)?.Title;

            string pointsHtml = templatePoints;
            if (pointsHtml != null)
            {
                int points = 0;
                // Points are computed from a one-unit OrderLine at the discounted price, using the
                // winning promotion and only the point-related promotions that apply to this
                // order.
                if (DatabaseInterface.HasPoint && SessionVariable.CurrentOrder.CanHavePoints)
                {
                    var promos = Promotion.FilterByContext(Promotion.FilterByPoints(DatabaseInterface.GetPromotions()),
                        SessionVariable.CurrentOrder);
                    OrderLine line = new OrderLine();
                    line.IdProduct = oProduct.Id;
                    line.Quantity = 1;
                    line.PromotionActive = promo;
                    line.UnitPriceOverrided = oProduct.Price - rebate;
                    points = OrderLine.ValueToPoints(line.ComputePointsValue(promos));
                }

                if (points == 0)
                {
                    pointsHtml = null;
                }
                else
                {
                    // Points are converted with decimal division. Example: 40 points with an
                    // exchange value of 5 and an exchange count of 100 gives 40*5/100 = 2. Zero
                    // points hide the fragment entirely.
                    pointsHtml = string.Format(pointsHtml, points * (decimal)Settings.Current.StampExchangeValue / Settings.Current.StampExchangeNb);
                }
            }

            // Template slots are numbered as follows: {0} id, {1} title, {2} price, {3} brand, {4}
            // url, {5} images, {6} description, {7} add-to-cart, {8} promotion, {9} sold-out
            // badge, {10} primary image URL, {11} encoded title, {12} back-order, {13} pre-order,
            // {14} new badge, {15} add-to-cart attributes, {16} brand name, {17} product, {18}
            // default category title, {19} points, {20} encoded title without extras.
            return string.Format(template, oProduct.Id, sTitle, priceHtml, brandHtml, url, images, sDesc, addToCartHtml, sbPromo.ToString(),
                cartNotAvailable, oProduct.GetPictureUrl(Settings.Current.DisplayProductPrimaryImageSize), HttpUtility.HtmlEncode(sTitle), back, readyIn,
                isNewProduct, titleAttributeAddToCart, brandName, oProduct, categoryTitle, pointsHtml, HttpUtility.HtmlEncode(oProduct.GetTitleNoExtra()));
        }
    }
}
