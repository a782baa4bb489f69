/*
 * Pulls the Square catalogue and turns each item variation into a local product, matched to
 * existing products by CodeRef. ImportProducts lists every ITEM and IMAGE object through
 * ListCatalog, which follows Square's page cursor. It then creates, updates and saves products
 * according to its flags, and afterwards asks Square for the stock counts of the products it
 * saved. Every request goes through Call, which sends the API key as a bearer token and parses the
 * JSON reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pos.Shared;
using WebSite;
using WebSite.Admin;

namespace Gateway.Square
{
    /// <summary>
    /// Imports the shop's Square catalogue through the Square API (Settings.SquareApiUrl, with the
    /// token Settings.SquareApiKey): each variation of an item is a product (CodeRef = the variation's id).
    /// </summary>
    public class SquareWrapper
    {
        /// <summary>
        /// Sends a GET when body is null; otherwise it uploads body as JSON with the given method.
        /// The reply must be a JSON object or JObject.Parse throws, and WebClient raises a
        /// WebException on an error status.
        /// </summary>
        private JObject Call(string method, string path, object body = null)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + Settings.Current.SquareApiKey;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // Trimming the trailing slash lets the setting end with or without one, since
                // every path starts with a slash.
                var url = Settings.Current.SquareApiUrl.TrimEnd('/') + path;
                return JObject.Parse(body == null ? client.DownloadString(url) : client.UploadString(url, method, JsonConvert.SerializeObject(body)));
            }
        }

        /// <summary>The catalogue's objects of the types (ITEM, IMAGE), every page of it.</summary>
        private List<JObject> ListCatalog(string types)
        {
            var objects = new List<JObject>();
            string cursor = null;
            // Each reply may give a cursor for the next page, and the loop ends when a page comes
            // back without one, so even an empty catalogue takes one request.
            do
            {
                var page = Call("GET", "/v2/catalog/list?types=" + types + (cursor == null ? "" : "&cursor=" + Uri.EscapeDataString(cursor)));
                objects.AddRange((page["objects"] as JArray ?? new JArray()).OfType<JObject>());
                cursor = (string)page["cursor"];
            }
            while (!string.IsNullOrEmpty(cursor));
            return objects;
        }

        /// <summary>
        /// Creates the products of the variations not imported yet (importNew), updates the others
        /// (update: price and barcode, with importTitle their title), adds their Square picture to the
        /// products without one (importPhotos), and sets their stock at the default store to Square's
        /// count (importInventory). Tells the user what it did.
        /// </summary>
        public void ImportProducts(bool importNew, bool update, bool importTitle, bool importPhotos, bool importInventory)
        {
            var objects = ListCatalog("ITEM,IMAGE");
            // Image ids mapped to their URL, used below to find an item's picture; the URL is null
            // when the image has no image_data.
            var images = objects.Where(o => (string)o["type"] == "IMAGE").ToDictionary(o => (string)o["id"], o => (string)o["image_data"]?["url"]);
            var existing = new Dictionary<string, Product>();
            // Products without a CodeRef are never matched; when two share one, the last one read
            // wins.
            foreach (var product in Product.FindAll(false).Where(p => !string.IsNullOrWhiteSpace(p.CodeRef)))
            {
                existing[product.CodeRef] = product;
            }
            var imported = new List<Product>();
            int created = 0, updated = 0;
            foreach (var item in objects.Where(o => (string)o["type"] == "ITEM"))
            {
                var data = item["item_data"];
                var variations = (data?["variations"] as JArray ?? new JArray()).OfType<JObject>().ToList();
                // Only the item's first image is used, taken from image_ids or else from image_id.
                var idImage = (string)data?["image_ids"]?.FirstOrDefault() ?? (string)data?["image_id"];
                foreach (var variation in variations)
                {
                    var variationData = variation["item_variation_data"];
                    var isNew = !existing.TryGetValue((string)variation["id"], out var product);
                    // A new variation is processed only with importNew and a known one only with
                    // update; the rest are left untouched and not counted.
                    if (isNew ? !importNew : !update)
                    {
                        continue;
                    }
                    if (isNew)
                    {
                        product = new Product(true) { CodeRef = (string)variation["id"], DescriptionFr = (string)data?["description"] };
                    }
                    if (isNew || importTitle)
                    {
                        var name = (string)variationData?["name"];
                        // With several variations the title joins the item and variation names, so
                        // item Shirt with variation Large gives "Shirt Large"; a lone variation
                        // takes the item name alone.
                        product.TitleFr = variations.Count > 1 && !string.IsNullOrWhiteSpace(name) ? $"{data?["name"]} {name}" : (string)data?["name"];
                    }
                    var amount = variationData?["price_money"]?["amount"];
                    if (amount != null)
                    {
                        // Square amounts are in the smallest currency unit, so 1299 becomes 12.99.
                        product.Price = (decimal)amount / 100;
                    }
                    var sku = (string)variationData?["sku"];
                    if (!string.IsNullOrWhiteSpace(sku))
                    {
                        product.Barcodes = sku;
                    }
                    // A picture is added only to a product that has none, and only when the item's
                    // image has a URL.
                    if (importPhotos && product.PictureId == 0 && idImage != null && images.TryGetValue(idImage, out var url) && !string.IsNullOrWhiteSpace(url))
                    {
                        ImportProductHelper.AddImageToProduct(product, url);
                    }
                    product.Save();
                    // Registering the saved product keeps a later variation with the same id from
                    // creating it a second time.
                    existing[product.CodeRef] = product;
                    imported.Add(product);
                    if (isNew)
                    {
                        created++;
                    }
                    else
                    {
                        updated++;
                    }
                }
            }
            var counted = 0;
            if (importInventory && imported.Count > 0)
            {
                // One batch request covers the ids of all products saved in this run, and only
                // counts in state IN_STOCK are applied below.
                var counts = Call("POST", "/v2/inventory/counts/batch-retrieve", new { catalog_object_ids = imported.Select(p => p.CodeRef).ToArray() })["counts"] as JArray ?? new JArray();
                foreach (var count in counts.Where(c => (string)c["state"] == "IN_STOCK"))
                {
                    var product = imported.FirstOrDefault(p => p.CodeRef == (string)count["catalog_object_id"]);
                    if (product != null)
                    {
                        // The quantity arrives as a string and replaces the stock at the default
                        // store.
                        product.GetInventoryForStore(Settings.Current.IdStoreDefault).Qty = Util.StrToDecimal((string)count["quantity"]);
                        product.Save();
                        counted++;
                    }
                }
            }
            UserMessage.AddMessage(MsgCategory.Success, $"Square: {created} produit(s) créé(s), {updated} mis à jour, inventaire de {counted} produit(s)");
        }
    }
}
