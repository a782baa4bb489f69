/*
 * Crawls a product listing site from a start URL, following pager links until no unvisited listing
 * page remains. Every product link found on a listing page is fetched once. When that page's
 * description block yields a code matching an existing product code, the product's French
 * description is updated and, if it has no picture yet, the page's photos are uploaded and
 * attached. Visited listing pages are tracked in listingPages and product pages in
 * uriProductsDone. _domain, taken from the first absolute URL, turns the site's relative links
 * into full addresses.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite.Admin.import
{
    public partial class ImportDupralSite : System.Web.UI.Page
    {
        /// <summary>
        /// Listing page links already visited, compared exactly as given in the href or start URL,
        /// so the crawl never queues them again.
        /// </summary>
        private readonly HashSet<string> listingPages = new HashSet<string>();
        private string _domain;
        /// <summary>
        /// Existing products keyed by Code, compared ignoring case under the current culture;
        /// filled at the start of each crawl.
        /// </summary>
        private Dictionary<string, Pos.Shared.Product> _productByCode = new Dictionary<string, Pos.Shared.Product>(StringComparer.CurrentCultureIgnoreCase);
        private readonly HashSet<string> uriProductsDone = new HashSet<string>();

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void cmdFindPages_Click(object sender, EventArgs e)
        {
            foreach (var product in Pos.Shared.Product.FindAll().Where(p => !string.IsNullOrWhiteSpace(p.Code)))
            {
                _productByCode[product.Code] = product;
            }

            // Pending listing pages. Because it is a set, a link found on several pages is queued
            // only once.
            HashSet<string> uriToVisit = new HashSet<string>();
            uriToVisit.Add(txtUrlStart.Text);
            using (var wc = new WebClient())
            {
                while (uriToVisit.Any())
                {
                    string uri = uriToVisit.First();
                    uriToVisit.Remove(uri);
                    listingPages.Add(uri);
                    // Pager hrefs are relative, so they are prefixed with the remembered domain;
                    // an absolute URL sets that domain only while it is still null.
                    if (!uri.StartsWith("http"))
                    {
                        uri = "http://" + _domain + uri;
                    }
                    else if (_domain == null)
                    {
                        _domain = new Uri(uri).Authority;
                    }
                    string s = wc.DownloadString(uri);
                    HtmlDocument doc = new HtmlDocument();
                    doc.LoadHtml(s);

                    HtmlNodeCollection newPagingPages = doc.DocumentNode.SelectNodes("//li[@class='pager-item']");
                    if (newPagingPages != null)
                    {
                        foreach (var node in newPagingPages)
                        {
                            string link = node.FirstChild.GetAttributeValue("href", null);
                            if (!listingPages.Contains(link) && !uriToVisit.Contains(link))
                            {
                                uriToVisit.Add(link);
                            }
                        }
                    }
                    // Each product link found in the listing view is handed to
                    // DownloadProductPage, which skips links already processed.
                    HtmlNodeCollection products = doc.DocumentNode.SelectNodes("//div[@class='views-field views-field-nothing']//span/a");
                    if (products != null)
                    {
                        foreach (var node in products)
                        {
                            DownloadProductPage(node.GetAttributeValue("href", null));
                        }
                    }
                }
            }
        }

        private void DownloadProductPage(string url)
        {
            if (uriProductsDone.Contains(url))
            {
                return;
            }
            using (var wc = new WebClient())
            {
                wc.Encoding = System.Text.Encoding.UTF8;
                string s = wc.DownloadString("http://" + _domain + url);
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(s);
                var listIdNodes = doc.DocumentNode.SelectNodes("//div[@class='views-field-field_description_produit']//p");
                // Only pages whose description block has exactly three paragraphs are read: the
                // first paragraph is the description, the second the product code.
                if (listIdNodes != null && listIdNodes.Count == 3)
                {
                    string code = listIdNodes[1].InnerText;
                    if (_productByCode.TryGetValue(code, out var product))
                    {

                        bool tosave = false;
                        string desc = listIdNodes[0].InnerText;
                        if (desc != product.DescriptionFr)
                        {
                            product.DescriptionFr = desc;
                            tosave = true;
                        }
                        // Photos are fetched only for products whose PictureId is 0, and then
                        // every matching image on the page is downloaded, uploaded and attached.
                        if (product.PictureId == 0)
                        {
                            HtmlNodeCollection pictures = doc.DocumentNode.SelectNodes("//div[@class='views-field-field_photos_produit']//div//ul//li//a//img[@typeof='foaf:Image']");
                            if (pictures != null)
                            {
                                foreach (var picture in pictures)
                                {
                                    string uriPicture = (picture).GetAttributeValue("src", null);
                                    using (WebClient client = new WebClient())
                                    {
                                        byte[] data = client.DownloadData(uriPicture);
                                        product.AddPicture(WebSite.ImageUpload.UploadImage(data, false, Pos.Shared.Images.Type.Product));
                                        tosave = true;
                                    }
                                }
                            }
                        }

                        // Saving happens only when the description changed or a picture was added.
                        if (tosave)
                        {
                            product.Save();
                        }
                    }
                    else
                    {
                        // Codes with no matching product are written to the page output with their
                        // URL.
                        Context.Response.Write(code + " " + url + "<br>");
                    }
                }
            }
            // Marked done after any outcome, including pages without three paragraphs, so each
            // product URL is downloaded at most once per crawl.
            uriProductsDone.Add(url);
        }
    }
}
