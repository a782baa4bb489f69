/*
 * Copies a shop product into a schema.org Product that is serialized for search engines. The price
 * and availability go into a single Offer.
 */
using Newtonsoft.Json;
using Oblelor;
using Pos.Shared;

namespace WebSite.Models.LdJson
{
    /// <summary>schema.org Product, for search engines (script application/ld+json).</summary>
    public class Product
    {
        public Product(Pos.Shared.Product product)
        {
            name = product.TitleWeb;
            // HTML is stripped from the description first, then the result is passed on with a
            // limit of 5000.
            description = Util.StringTrimMaxLength(UtilWeb.StripHTML(product.Description, true), 5000);
            sku = product.Code;
            if (product.HasPicture)
            {
                // The image stays null when the product has no picture.
                image = Settings.Current.GetFullUrl(product.GetPictureUrl(500));
            }
            var brandCategory = product.CategoryBrand;
            if (brandCategory != null)
            {
                // The brand stays null when the product has no brand category.
                brand = new Brand { name = brandCategory.Title };
            }
            offers = new Offer
            {
                url = Settings.Current.GetFullUrl(product.GetUrl()),
                price = product.Price,
                availability = product.IsInStock(SessionVariable.CurrentOrder) ? "https://schema.org/InStock" : "https://schema.org/OutOfStock",
            };
        }

        [JsonProperty("@context")]
        public string context = "https://schema.org";
        [JsonProperty("@type")]
        public string type = "Product";
        public string name;
        public string image;
        public string description;
        public string sku;
        public Brand brand;
        public Offer offers;

        public class Brand
        {
            [JsonProperty("@type")]
            public string type = "Brand";
            public string name;
        }
    }
}
