/*
 * Imports products from a store's public storefront API: it loads the page at the entered URL,
 * takes the websiteId found in it, and requests up to 1000 products from the first page of the
 * product list. Each listing whose id is not already some product's IdReference gets its details
 * downloaded, its description cleaned, its image assets uploaded, and is saved as a new product.
 * Existing products are never updated. One WebClient serves every request, and a progress line is
 * flushed to the response after each saved product.
 */
using Newtonsoft.Json;
using Pos.Shared;
using System;
using System.Linq;
using WebSite;

namespace WebSite.Admin.onetime
{
    public partial class ImportProductGoDaddy : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void cmdImport_Click(object sender, EventArgs e)
        {
            System.Net.WebClient wc = new System.Net.WebClient();
            var response = wc.DownloadString(txtUrl.Text);
            // The value returned for the websiteId markers becomes the subdomain of the store API
            // host used below.
            string id = UtilWeb.FindBetween("{\"websiteId\":\"", "\"}", response);

            string url = "https://" + id + ".mysimplestore.com/api/v2/products?page_fallback=true&app=vnext&page=1&per_page=1000";
            response = wc.DownloadString(url);

            var res = Newtonsoft.Json.JsonConvert.DeserializeObject<GoDaddyResult>(response);
            int i = 0;

            // Only non-zero references are collected, so products without a reference never block
            // an import.
            var lookup = new System.Collections.Generic.HashSet<int>(
                Product.FindAll(false).Where(p=> p.IdReference != 0).Select(p=> p.IdReference));

            foreach (var listing in res.products)
            {
                i++;
                if (!lookup.Contains(listing.id))
                {
                    url = "https://" + id + ".mysimplestore.com/api/v2/products/" + listing.slug + "?app=vnext";

                    response = wc.DownloadString(url);
                    var details = Newtonsoft.Json.JsonConvert.DeserializeObject<GoDaddyProductSingle>(response);
                    // The listing's numeric price is used because the detail record carries its
                    // price only as display text.
                    Product product = new Product(true, null);
                    product.TitleEn = details.name;
                    product.Price = listing.price.numeric;
                    product.DescriptionEn = details.description;

                    // Drops a leading two-character marker after the opening tag: the prefix is
                    // exactly five characters, so Substring(5) removes it whole and "<p>" is put
                    // back.
                    if (product.DescriptionEn != null && product.DescriptionEn.StartsWith("<p>Â\u00A0"))
                    {
                        product.DescriptionEn = "<p>" + product.DescriptionEn.Substring(5);
                    }

                    // Removes the last six characters, the two marker characters and "</p>", then
                    // appends "</p>" again.
                    if (product.DescriptionEn != null && product.DescriptionEn.EndsWith(" Â\u00A0</p>"))
                    {
                        product.DescriptionEn = product.DescriptionEn.Substring(0, product.DescriptionEn.Length - 6) + "</p>";
                    }

                    // Storing the store's id lets the lookup above skip this product on the next
                    // run.
                    product.IdReference = details.id;

                    // Only image assets are downloaded, each from its zoom URL, and uploaded
                    // before the single Save.
                    foreach (var a in details.assets.Where(a => a.type == "image"))
                    {
                        var data = wc.DownloadData(a.zoom_image_url);
                        product.AddPicture(ImageUpload.UploadImage(data, true));
                    }

                    product.Save();

                    // Flushing after each product shows progress while the long request is still
                    // running.
                    Context.Response.Write($"{product.Title} #{i} / {res.products.Length}<br>");
                    Context.Response.Flush();
                }
            }
        }

        #region Json

        /// <summary>
        /// Top-level shape of the product list response; only products is read.
        /// </summary>
        public class GoDaddyResult
        {
            public int count;
            public int total_count;
            public string domain;
            public GoDaddyProductListing[] products;
        }

        public class GoDaddyProductListing : GoDaddyProductBase
        {
            public GoDaddyPrice price;
        }

        /// <summary>
        /// Detail response, used for the name, the HTML description and the assets.
        /// </summary>
        public class GoDaddyProductSingle : GoDaddyProductBase
        {
            public string price; // $264.95
            public string description;
        }

        public abstract class GoDaddyProductBase
        {
            public int id; //": 848204735,
            public string slug;
            public string name;
            public string sku;
            public string description_text;
            public GoDaddyAsset[] assets;
        }

        public class GoDaddyPrice
        {
            public string display; // $264.95
            public decimal numeric; // 264.95
            public string currency; // CAD
        }

        public class GoDaddyAsset
        {
            public int id; // "id": 848276778,
            public string type; // "type": "video",
            public string zoom_image_url;
        }

        #endregion
    }
}
