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
            string id = UtilWeb.FindBetween("{\"websiteId\":\"", "\"}", response);

            string url = "https://" + id + ".mysimplestore.com/api/v2/products?page_fallback=true&app=vnext&page=1&per_page=1000";
            response = wc.DownloadString(url);

            var res = Newtonsoft.Json.JsonConvert.DeserializeObject<GoDaddyResult>(response);
            int i = 0;

            var lookup = new System.Collections.Generic.HashSet<int>(
                Product.FindAll(false).Where(p=> p.IdReference != 0).Select(p=> p.IdReference));

            foreach (var p in res.products)
            {
                i++;
                if (!lookup.Contains(p.id))
                {
                    url = "https://" + id + ".mysimplestore.com/api/v2/products/" + p.slug + "?app=vnext";

                    response = wc.DownloadString(url);
                    var p2 = Newtonsoft.Json.JsonConvert.DeserializeObject<GoDaddyProductSingle>(response);
                    Product p3 = new Product(true, null);
                    p3.TitleEn = p2.name;
                    p3.Price = p.price.numeric;
                    p3.DescriptionEn = p2.description;

                    if (p3.DescriptionEn != null && p3.DescriptionEn.StartsWith("<p>Â\u00A0"))
                    {
                        p3.DescriptionEn = "<p>" + p3.DescriptionEn.Substring(5);
                    }

                    if (p3.DescriptionEn != null && p3.DescriptionEn.EndsWith(" Â\u00A0</p>"))
                    {
                        p3.DescriptionEn = p3.DescriptionEn.Substring(0, p3.DescriptionEn.Length - 6) + "</p>";
                    }

                    p3.IdReference = p2.id;

                    foreach (var a in p2.assets.Where(a => a.type == "image"))
                    {
                        var data = wc.DownloadData(a.zoom_image_url);
                        p3.AddPicture(ImageUpload.UploadImage(data, true));
                    }

                    p3.Save();

                    Context.Response.Write($"{p3.Title} #{i} / {res.products.Length}<br>");
                    Context.Response.Flush();
                }
            }
        }

        #region Json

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
