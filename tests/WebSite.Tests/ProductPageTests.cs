/*
 * Tests the public product page end to end against a running site: each test inserts products,
 * stock, promotions and related rows through Site, requests the page over HTTP, and checks both
 * the HTML and the JSON the page embeds. The helpers build the JSON bodies by string
 * interpolation. Stock returns a fragment that begins with a comma and is passed in Product's last
 * argument. Every title, code and address carries U, so rows left by earlier runs never match. The
 * first test changes site settings and restarts the site, then puts the settings back and restarts
 * again in its finally block.
 */
using System;
using System.Net;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The product page (fr/Product.aspx on ProductPage2, reached by the routes /fr/p/...; ?id=N on Product.aspx).</summary>
    public class ProductPageTests
    {
        /// <summary>
        /// Ticks of the current time, written as digits. Being static, it is the same for every
        /// test of the class in one run, and it appears in titles, codes, slugs and expected text.
        /// </summary>
        private static readonly string U = DateTime.Now.Ticks.ToString();

        /// <summary>
        /// Read again on each use: the lowest store id, which is the store whose inventory Stock
        /// fills.
        /// </summary>
        private static int Store => (int)Site.Scalar("select min(id) from stores");

        /// <summary>
        /// The title also serves as the product code. Neither title nor more is escaped, so neither
        /// may contain a quote, and more must start with a comma because it is pasted just before
        /// the closing brace.
        /// </summary>
        private static int Product(string title, decimal price, string more = "") =>
            Site.Insert("products", $"{{\"TitleFr\":\"{title}\",\"Price\":{price},\"Code\":\"{title}\"{more}}}");

        /// <summary>
        /// For example, Stock(2) with store 1 gives ,"Inventories":{"1":{"Qty":2}}, ready to pass
        /// as Product's more.
        /// </summary>
        private static string Stock(decimal qty) => $",\"Inventories\":{{\"{Store}\":{{\"Qty\":{qty}}}}}";

        /// <summary>
        /// Applies to the single product given. From and to are ISO dates, and the tests pick them
        /// so the promotion is running, over, or still to come today.
        /// </summary>
        private static int Promotion(string description, decimal percentage, int idProduct, string from, string to) =>
            Site.Insert("Promotions", $"{{\"Description\":\"{description}\",\"DescriptionShort\":\"{description}\",\"Percentage\":{percentage},\"IdProducts\":[{idProduct}],\"InfoValidFrom\":\"{from}\",\"InfoValidTo\":\"{to}\"}}");

        /// <summary>
        /// Fails the test unless the page answers 200, then returns its body as text.
        /// </summary>
        private static string Page(string path, CookieContainer cookies = null)
        {
            var response = Site.Get(path, cookies);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return Site.Text(response);
        }

        [Fact]
        public void ProductPageShowsTheProductItsVariantsSuggestionsAndAvailability()
        {
            // These settings turn on the grouping of variants, four suggestions and the screen
            // note. The finally block clears them and restarts the site again, so the other tests
            // see the site without them.
            Site.SetSetting("GroupProducts", "true");
            Site.SetSetting("_ProductNbSuggestions", "4");
            Site.SetSetting("WebDisplayScreenNote", "true");
            Site.Restart();
            try
            {
                // The last ten digits of U, so the video id is unique to the run.
                var video = "v" + U.Substring(U.Length - 10);
                var category = Site.Insert("category", $"{{\"TitleFr\":\"Vêtements {U}\",\"IdParent\":1,\"Active\":true,\"ImageId\":900000002,\"Videos\":[{{\"Url\":\"https://youtu.be/{video}\"}}],\"NoteScreen\":\"Note {U}\"}}");
                var size = Site.Insert("attributs", $"{{\"NameFr\":\"Taille {U}\",\"IsMatrix\":true,\"VisibleOnline\":true,\"SortingAutomatic\":true,\"Values\":[{{\"Id\":1,\"TitleFr\":\"Petit\"}},{{\"Id\":2,\"TitleFr\":\"Grand\"}}]}}");
                var inCategory = $",\"IdCategories\":[{category}],\"IdCategoryDefault\":{category}";
                var group = $",\"GroupByKey\":\"Chandail {U}\"";
                // The small variant: price 24, two in stock, value 1 of the size attribute, an
                // HTML description, and a picture of its own.
                var small = Product($"Chandail {U}", 24, inCategory + group + Stock(2) + $",\"AttributeValues\":{{\"{size}\":[1]}},\"DescriptionFr\":\"Un chandail <b>chaud</b>\",\"PictureId\":900000001");
                // Same title and group key as small, but price 26, value 2 and no stock, so the
                // two products fall into one group.
                var large = Product($"Chandail {U}", 26, inCategory + group + $",\"AttributeValues\":{{\"{size}\":[2]}}");
                var suggestion = Product($"Tuque {U}", 12, inCategory + Stock(5));
                // 25 % off small: 24 × 0.75 = 18, the price the page must show below.
                Promotion($"Soldes {U}", 25, small, "2020-01-01T00:00:00", "2099-01-01T00:00:00");
                // The family lists the tuque as a suggestion for small.
                Site.Insert("ProductFamilies", $"{{\"Name\":\"Chandails {U}\",\"Products\":{{\"IdProducts\":[{small}]}},\"Suggestions\":{{\"IdProducts\":[{suggestion}]}}}}");

                // ?id=N and another spelling of the address go to the product's own address.
                var url = $"/fr/p/{small}/chandail-{U}";
                // Each path must answer 301 with a Location ending in the product's own address.
                // The last path has the right id but a wrong slug.
                foreach (var path in new[] { $"/Product.aspx?id={small}", $"/fr/Product.aspx?id={small}", $"/fr/p/{small}/autre" })
                {
                    var redirect = Site.Get(path);
                    Assert.Equal(HttpStatusCode.MovedPermanently, redirect.StatusCode);
                    Assert.EndsWith(url, redirect.Headers.Location.ToString());
                }

                var page = Page(url);
                Assert.Contains($"<h1 class=\"product-title\">Chandail {U}</h1>", page);
                Assert.Contains("Un chandail <b>chaud</b>", page);
                // its category's picture (after its own), video and note are shown with it
                Assert.Contains("src=\"/i/900000001.jpg\" alt=\"Chandail " + U + "\" onerror=\"this.remove()\" /><img class=\"product-image-small\" src=\"/i/900000002.jpg\"", page);
                Assert.Contains("youtube.com/embed/" + video, page);
                Assert.Contains($"<div class='product-note'>Note {U}</div>", page);
                Assert.Contains($"\"Promo\":{{\"Id\":", page);
                Assert.Contains($"\"Description\":\"Soldes {U}\",\"ValidTo\":", page);
                // The regex accepts 18 with or without trailing decimal zeros.
                Assert.Matches(@"""Price"":18(\.0+)?\}", page);
                Assert.Contains("\"InStock\":true,\"CanBeAddedToCart\":true}", page);
                Assert.Contains("<span class=\"availability availability-stock-available\">En inventaire</span>", page);
                // the attribute's values, and the variants by them, sorted by title
                Assert.Contains("var attribs = [{\"Id\":" + size + ",\"Title\":\"Taille " + U + "\",\"Values\":[{\"Id\":2,\"Text\":\"Grand\"},{\"Id\":1,\"Text\":\"Petit\"}]}]", page);
                Assert.Contains("var products = [{\"Id\":" + large + ",", page);
                Assert.Contains("{\"Id\":" + small + ",", page);
                Assert.Matches(@"""PriceDiscount"":18(\.0+)?,", page);
                Assert.Contains("var product = {\"Id\":" + small + ",", page);
                Assert.Contains($"var _suggestions = [", page);
                Assert.Contains($"\"Id\":{suggestion},\"Code\":\"Tuque {U}\"", page);
                // The other variant of the same group must not be offered as a suggestion.
                Assert.DoesNotContain($"\"Id\":{large},\"Code\"", page);

                // The group's own address shows the variants as one product, from the lowest price to the highest.
                var groupPage = Page($"/fr/p/chandail-{U}");
                Assert.Contains($"\"Url\":\"/fr/p/chandail-{U}\"", groupPage);
                Assert.Matches(@"""Price"":24(\.0+)?,""PriceMax"":26(\.0+)?,", groupPage);
                Assert.Contains("\"IsCombine\":true", groupPage);
            }
            finally
            {
                Site.SetSetting("GroupProducts", null);
                Site.SetSetting("_ProductNbSuggestions", null);
                Site.SetSetting("WebDisplayScreenNote", null);
                Site.Restart();
            }
        }

        [Fact]
        public void ThePriceShowsTheRunningPromotionOrTheNextOne()
        {
            // 10 % off 40 gives 36, shown next to the struck-out original price.
            var running = Product($"Marteau {U}", 40, Stock(1));
            Promotion($"Rabais {U}", 10, running, "2020-01-01T00:00:00", "2099-01-01T00:00:00");
            var page = Page($"/fr/p/{running}/marteau-{U}");
            Assert.Contains("<del class=\"price-original\">", page);
            Assert.Matches(@"""Price"":36(\.0+)?\}", page);
            Assert.Contains($"<div class=\"product-promotion\"><b>Rabais {U}</b>", page);

            // This promotion ended in 2021, so none applies and no original price is struck out.
            var ended = Product($"Pince {U}", 40, Stock(1));
            Promotion($"Passé {U}", 10, ended, "2020-01-01T00:00:00", "2021-01-01T00:00:00");
            page = Page($"/fr/p/{ended}/pince-{U}");
            Assert.Contains("\"Promo\":null", page);
            Assert.DoesNotContain("price-original", page);

            // A promotion to come is announced with its price; the price itself stays.
            var later = Product($"Scie {U}", 40, Stock(1));
            Promotion($"Bientôt {U}", 50, later, "2098-01-01T00:00:00", "2099-01-01T00:00:00");
            page = Page($"/fr/p/{later}/scie-{U}");
            Assert.Contains($"\"Description\":\"Bientôt {U}\"", page);
            Assert.Matches(@"""Price"":20(\.0+)?\}", page);
            Assert.DoesNotContain("price-original", page);
        }

        [Fact]
        public void AProductOutOfStockIsAddedAsSuchUnlessItIsDiscontinuedOrAFullEvent()
        {
            // With zero stock the product can still be added to the cart, and the not-available
            // notice is shown.
            var outOfStock = Product($"Clou {U}", 5, Stock(0));
            var page = Page($"/fr/p/{outOfStock}/clou-{U}");
            Assert.Contains("\"InStock\":false,\"CanBeAddedToCart\":true}", page);
            Assert.Contains("class=\"stock-not\">", page);
            Assert.Contains("<span>Non disponible</span>", page);

            // Same stock, but Status 2: the product cannot be added, and the withdrawn-from-sale
            // message is shown.
            var discontinued = Product($"Vis {U}", 5, Stock(0) + ",\"Status\":2");
            page = Page($"/fr/p/{discontinued}/vis-{U}");
            Assert.Contains("\"InStock\":false,\"CanBeAddedToCart\":false}", page);
            Assert.Contains("<b>Produit retiré de la vente</b> Ce produit ne peut pas être commandé", page);

            // Type 2 with a future AvailableAt makes the product an event. At zero places it is
            // full and cannot be added.
            var fullEvent = Product($"Atelier {U}", 50, Stock(0) + ",\"Type\":2,\"AvailableAt\":\"2099-01-01T10:00:00\"");
            page = Page($"/fr/p/{fullEvent}/atelier-{U}");
            Assert.Contains("\"IsEvent\":true", page);
            Assert.Contains("\"InStock\":false,\"CanBeAddedToCart\":false}", page);
            Assert.Contains("class=\"product-out-of-stock\">Complet : il ne reste plus de place pour cet événement.</span>", page);
        }

        [Fact]
        public void AnUnknownProductGoesToTheSearchWithAMessage()
        {
            // The cookie container carries the session over to the search page, where the message
            // about the unknown product is read.
            var cookies = new CookieContainer();
            var response = Site.Get($"/fr/p/999999999/perdu-{U}", cookies);
            // An id that does not exist answers 302 to the search, with the slug as the query.
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.EndsWith($"/fr/Search.aspx?q=perdu-{U}", response.Headers.Location.ToString());

            var next = Page(response.Headers.Location.ToString(), cookies);
            Assert.Contains($"Produit non existant: perdu-{U}", next);
        }
    }
}
