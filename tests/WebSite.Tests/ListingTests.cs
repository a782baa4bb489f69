/*
 * Exercises the shop's product listing pages over HTTP against a running site. Each test inserts
 * its own categories and products with a random eight-character key in every title and slug, so
 * searches and addresses only find that run's rows. The tests then read the rendered HTML or the
 * listing script data and compare product card ids, links, filters and paging. Cards gives the
 * card ids in page order, and Html fails unless the answer is 200. The last test changes a site
 * setting and restarts the site, and puts both back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The product listings (fr/Listing.aspx through the listing addresses, fr/ListingPage2.aspx for page script).</summary>
    public class ListingTests
    {
        /// <summary>
        /// Takes eight hex characters of a new GUID. They go into titles, codes and slugs so each
        /// test's rows can be told apart from every other row in the shared database.
        /// </summary>
        private static string NewKey() => Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Builds the JSON by string concatenation, so title and extra must not hold quotes or
        /// backslashes. When extra is given, it starts with a comma and adds more properties, for
        /// example ",\"WithoutProduct\":true".
        /// </summary>
        private static int Category(string title, int idParent, string extra = "") =>
            Site.Insert("category", "{\"TitleFr\":\"" + title + "\",\"IdParent\":" + idParent + extra + "}");

        /// <summary>
        /// Writes the price with the invariant culture so 12.5 stays 12.5 in the JSON whatever the
        /// machine's culture. The product goes in one category, which is also its default, and gets
        /// a unique code made of L plus a new key.
        /// </summary>
        private static int Product(string title, decimal price, int idCategory, string extra = "") =>
            Site.Insert("products", "{\"Code\":\"L" + NewKey() + "\",\"TitleFr\":\"" + title + "\",\"Price\":" + price.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + ",\"IdCategories\":[" + idCategory + "],\"IdCategoryDefault\":" + idCategory + extra + "}");

        /// <summary>The ids of the product cards of the page, in their order.</summary>
        private static List<int> Cards(string html) =>
            Regex.Matches(html, "<div class=\"product\" data-id=\"(\\d+)\"").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();

        /// <summary>
        /// Asserts a 200 answer before returning the body, so a redirect or an error fails here
        /// rather than in a later Contains.
        /// </summary>
        private static string Html(string path)
        {
            var response = Site.Get(path);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return Site.Text(response);
        }

        /// <summary>
        /// Builds a brand, a parent category Jouets with no products of its own, and two
        /// sub-categories. It adds three products: red (10, in the brand, in stock, under a 25%
        /// promotion), blue (20, favourite and starred) and top (30, created today).
        /// </summary>
        [Fact]
        public void ListingsShowTheirProductsWithFiltersPromotionAndSubCategoryTiles()
        {
            var key = NewKey();
            var brand = Site.Insert("category", "{\"TitleFr\":\"Marque " + key + "\",\"IdParent\":0,\"Type\":1}");
            var toys = Category("Jouets " + key, 1, ",\"WithoutProduct\":true");
            var balls = Category("Balles " + key, toys, ",\"DescriptionFr\":\"Des balles qui rebondissent\"");
            var tops = Category("Toupies " + key, toys);
            var red = Product("Balle rouge " + key, 10, balls, ",\"IdCategoryBrand\":" + brand + ",\"Inventories\":{\"1\":{\"Qty\":5}}");
            var blue = Product("Balle bleue " + key, 20, balls, ",\"IsFavorite\":true,\"DateProductStar\":\"" + DateTime.Now.ToString("s") + "\"");
            var top = Product("Toupie " + key, 30, tops, ",\"DateCreated\":\"" + DateTime.Today.ToString("s") + "\"");
            // The promotion stays valid far ahead, so it applies whenever the test runs; 25% off
            // red's price of 10 gives the 7.5 checked below.
            var promotion = Site.Insert("Promotions", "{\"Description\":\"Solde " + key + "\",\"DescriptionShort\":\"Balles " + key + " -25%\",\"IsDiscount\":true,\"Percentage\":25,\"IdProducts\":[" + red + "],\"InfoValidTo\":\"2099-01-01T00:00:00\"}");

            // A category without products of its own shows its sub-categories as tiles.
            var html = Html($"/fr/c/{toys}/jouets-{key}");
            Assert.Contains($"<a class=\"subcategory\" href=\"/fr/c/{balls}/balles-{key}\"", html);
            Assert.Contains($"<a class=\"subcategory\" href=\"/fr/c/{tops}/toupies-{key}\"", html);
            // The tile page lists sub-categories only, so no product card appears even though both
            // sub-categories hold products.
            Assert.Empty(Cards(html));

            // The category: its products by title, the promotion's price, the brand and price filters.
            html = Html($"/fr/c/{balls}/balles-{key}");
            Assert.Contains($"<h1>Jouets {key} > Balles {key}</h1>", html);
            Assert.Contains("Des balles qui rebondissent", html);
            Assert.Contains("document.body.classList.add('page-listing');", html);
            // Blue comes before red because cards are in title order, and "Balle bleue" sorts
            // before "Balle rouge".
            Assert.Equal(new List<int> { blue, red }, Cards(html));
            Assert.Contains("<span class=\"price-discount\" itemprop=\"price\" value=\"7.5\">", html);
            Assert.Contains($"<div class=\"product-promotion\" title=\"Solde {key}\">Balles {key} -25%</div>", html);
            Assert.Contains($"<a href=\"/fr/m/{brand}/marque-{key}\">Marque {key}</a>", html);
            Assert.Contains($"href=\"/fr/c/{balls}/balles-{key}?brand={brand}\">Marque {key}</a>", html);
            // The 0 $ - 25 $ band links with max=24.99. Both balls, priced 10 and 20, fall in it,
            // hence the count (2).
            Assert.Contains($"href=\"/fr/c/{balls}/balles-{key}?max=24.99\">0 $ - 25 $</a> <span class=count>(2)</span>", html);

            Assert.Equal(new List<int> { red }, Cards(Html($"/fr/c/{balls}/balles-{key}?brand={brand}")));
            // Only blue's price of 20 lies between 15 and 25.
            Assert.Equal(new List<int> { blue }, Cards(Html($"/fr/c/{balls}/balles-{key}?min=15&max=25")));
            Assert.Equal(new List<int> { red }, Cards(Html($"/fr/m/{brand}/marque-{key}")));
            Assert.Equal(new List<int> { blue, red }, Cards(Html($"/fr/Search.aspx?q=balle+{key}")));
            // A search inside the parent category also finds products that sit only in its
            // sub-categories.
            Assert.Equal(new List<int> { blue, red }, Cards(Html($"/fr/c/{toys}/jouets-{key}?q=balle+{key}")));
            Assert.Contains($"\"Products\":[{{\"Id\":{blue},", Html($"/fr/ListingPage2.aspx?cat={toys}&q=balle+{key}"));
            Assert.Equal(new List<int> { red }, Cards(Html($"/fr/Promo/{promotion}/balles-{key}-25")));
            Assert.Contains(red, Cards(Html("/fr/Rabais?page=all")));
            Assert.Contains(blue, Cards(Html("/fr/Favoris?page=all")));
            Assert.Contains(top, Cards(Html("/fr/Nouveautes?page=all")));

            // The listing data for page script.
            html = Html($"/fr/ListingPage2.aspx?cat={balls}&sort=PriceDesc");
            // Sorted by descending price, blue (20) comes before red (10). The breadcrumb holds
            // the home page and the parent, but not the category itself, which is in the title.
            Assert.Contains($"var _listing = {{\"Title\":\"Jouets {key} > Balles {key}\",\"Breadcrumb\":[{{\"a\":\"/fr/\",\"c\":\"Accueil\"}},{{\"a\":\"/fr/c/{toys}/jouets-{key}\",\"c\":\"Jouets {key}\"}}],\"Products\":[{{\"Id\":{blue},", html);
            Assert.Contains("\"Paging\":{\"ProductIndexStart\":1,\"ProductIndexLast\":2,\"ProductIndexTotal\":2,\"PageIndex\":1,\"PageTotal\":1}", html);
            Assert.Contains("\"@type\":\"BreadcrumbList\"", html);
        }

        /// <summary>
        /// Any other slug, a missing slug or a trailing slash gets a 301 to the category's own
        /// address and a line in the redirect log.
        /// </summary>
        [Fact]
        public void AnotherSpellingOfAListingAddressIsMovedPermanentlyToItsOwn()
        {
            var key = NewKey();
            var category = Category("Outils " + key, 1);
            Product("Marteau " + key, 12, category);

            foreach (var spelling in new[] { $"/fr/c/{category}/autre-nom", $"/fr/c/{category}", $"/fr/c/{category}/outils-{key}/" })
            {
                var response = Site.Get(spelling);
                Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
                Assert.Equal($"/fr/c/{category}/outils-{key}", response.Headers.Location.ToString());
                Assert.Contains($"Listing url is not the same: {spelling} vs /fr/c/{category}/outils-{key}. Lang:fr", Site.Log("redirect"));
            }

            // A slug that differs only in letter case is served with 200, not redirected, and its
            // canonical link gives the lower-case address.
            var html = Html($"/fr/c/{category}/OUTILS-{key.ToUpperInvariant()}");
            Assert.Contains($"<link href=\"{Site.Url}/fr/c/{category}/outils-{key}\" rel=\"canonical\" />", html);
            // With a query string, even a wrong slug is answered directly instead of redirected.
            Assert.Equal(HttpStatusCode.OK, Site.Get($"/fr/c/{category}/autre-nom?sort=Name").StatusCode);
        }

        [Fact]
        public void ListingIsCutInPagesOfTwentyFourWithAViewAll()
        {
            var key = NewKey();
            var category = Category("Pages " + key, 1);
            // Twenty-five products priced 1 to 25 and titled Article 01 to Article 25, so title
            // order is insertion order and ids line up with the cards.
            var ids = Enumerable.Range(1, 25).Select(i => Product($"Article {i:00} {key}", i, category)).ToList();

            var first = Html($"/fr/c/{category}/pages-{key}");
            // Twenty-four cards a page: the first page holds ids[0] to ids[23], and the page shows
            // "1 - 24 / 25".
            Assert.Equal(ids.Take(24).ToList(), Cards(first));
            Assert.Contains("1 - 24 / 25", first);
            Assert.Contains($"<li><a href=\"/fr/c/{category}/pages-{key}?page=2\">2</a></li>", first);
            Assert.Contains($"<a class='pagination-next' rel=next href=\"/fr/c/{category}/pages-{key}?page=2\">", first);

            var second = Html($"/fr/c/{category}/pages-{key}?page=2");
            Assert.Equal(new List<int> { ids[24] }, Cards(second));
            Assert.Contains("25 - 25 / 25", second);
            // The previous link of page 2 points at the bare address, without page=1.
            Assert.Contains($"<a class='pagination-previous' rel=prev href=\"/fr/c/{category}/pages-{key}\">", second);

            Assert.Equal(ids, Cards(Html($"/fr/c/{category}/pages-{key}?page=all")));
            // Page 2 of 25 products at 24 a page starts and ends at the 25th, and PageTotal is 25
            // divided by 24 rounded up, which is 2.
            Assert.Contains("\"Paging\":{\"ProductIndexStart\":25,\"ProductIndexLast\":25,\"ProductIndexTotal\":25,\"PageIndex\":2,\"PageTotal\":2}",
                Html($"/fr/ListingPage2.aspx?cat={category}&page=2"));
        }

        [Fact]
        public void AnOldAddressSearchesItsWordsWithANotFoundStatus()
        {
            var key = NewKey();
            var top = Product("Toupie " + key, 8, Category("Jeux " + key, 1));

            // The old address goes in the 404 parameter. Its name value toupie-key is searched as
            // the two words "toupie key", which finds the one product titled with them.
            var response = Site.Get($"/fr/Listing.aspx?404=" + Uri.EscapeDataString($"/cata/product_info.php?name=toupie-{key}"));
            var html = Site.Text(response);

            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Contains($"La page n'existe plus: {Site.Url}/cata/product_info.php?name=toupie-{key}", html);
            Assert.Contains($"<h1>Résultats de la recherche : toupie {key}</h1>", html);
            Assert.Equal(new List<int> { top }, Cards(html));
        }

        [Fact]
        public void ListingDataNeedsASignedInCustomerWhenTheShopIsNotOpenToAnonymousVisitors()
        {
            var key = NewKey();
            var category = Category("Privé " + key, 1);
            var product = Product("Article privé " + key, 5, category);
            var email = key + "@example.com";
            // The password is stored as an MD5 hash of the same text the login form posts below.
            var idCustomer = Site.Insert("customer", "{\"Email\":\"" + email + "\",\"Password\":\"" + Oblelor.Security.UtilCrypto.ComputeMd5("motdepasse") + "\"}");
            Site.Scalar("update customer set Email = @e where id = @id", new SqlParameter("@e", email), new SqlParameter("@id", idCustomer));

            // The setting is written before the restart, so the restarted site starts with
            // anonymous visits closed.
            Site.SetSetting("CanViewSiteAnonymous", "false");
            try
            {
                Site.Restart();
                var anonymous = Site.Get($"/fr/ListingPage2.aspx?cat={category}");
                // An anonymous call for the listing data is sent to the login page with 302
                // instead of being answered.
                Assert.Equal(HttpStatusCode.Found, anonymous.StatusCode);
                Assert.Equal("/fr/Login.aspx", anonymous.Headers.Location.ToString());

                var client = Site.Client(new CookieContainer());
                // The client keeps the login cookie in its CookieContainer, so the next request is
                // made as the signed-in customer.
                WebForm.Post(client, "/fr/Login.aspx", new Dictionary<string, string> { ["txtEmail"] = email, ["txtPassword"] = "motdepasse" }, "cmdLoggin");
                var signedIn = client.GetAsync($"/fr/ListingPage2.aspx?cat={category}").Result;
                Assert.Equal(HttpStatusCode.OK, signedIn.StatusCode);
                Assert.Contains($"\"Products\":[{{\"Id\":{product},", Site.Text(signedIn));
            }
            finally
            {
                // A null value returns the setting to its default, and the restart makes the site
                // read it again. Because this runs in finally, later tests see an open shop even
                // when an assertion above fails.
                Site.SetSetting("CanViewSiteAnonymous", null);
                Site.Restart();
            }
            // Confirms that anonymous visitors get the listing data again after the restore.
            Assert.Equal(HttpStatusCode.OK, Site.Get($"/fr/ListingPage2.aspx?cat={category}").StatusCode);
        }
    }
}
