/*
 * Tests of the French home page and the public category menu, run against settings that the
 * HomeSettings fixture writes once for the class. The fixture serializes the site's own setting
 * classes with a random key in every title, stores them, and restarts the site so the start reads
 * them; xUnit builds the fixture once and hands it to each test's constructor. Tests then add
 * their own products, promotions and categories, and look for the key in the HTML, so text from
 * other runs cannot match. Card cuts one product's markup out of the page, so assertions about
 * price and stock stay on that product.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Pos.Shared;
using WebSite.Models;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The home page (fr/Default.aspx) built from the setting _HomePageSettings, and the public master page's category menu.</summary>
    public class HomePageTests : IClassFixture<HomePageTests.HomeSettings>
    {
        /// <summary>The home page's settings, written once in the formats of the site's classes, then the site started again to read them.</summary>
        public class HomeSettings
        {
            /// <summary>
            /// Eight hex characters of a new GUID; every title written by the fixture and the tests
            /// carries it.
            /// </summary>
            public readonly string Key = Guid.NewGuid().ToString("N").Substring(0, 8);

            public HomeSettings()
            {
                // Local helper: a module with a French title only (English null) and optional
                // Data.
                HomePageSetting.HomePagePageModule Module(string name, bool enable, string title, string data = null) =>
                    new HomePageSetting.HomePagePageModule { Name = name, Enable = enable, Title = new Bilingual(title, null), Data = data };

                // Modules in display order; banner and liquidations have no title, and codehtml is
                // disabled and carries marker HTML that must never appear.
                var home = new HomePageSetting
                {
                    title = new Bilingual("Accueil " + Key, "Home " + Key),
                    description = new Bilingual("Boutique " + Key, "Shop " + Key),
                    Modules = new List<HomePageSetting.HomePagePageModule>
                    {
                        Module("html", true, "Bienvenue " + Key),
                        Module("banner", true, null),
                        Module("boxes", true, "Boîtes " + Key),
                        Module("freeText", true, "Mot " + Key),
                        Module("nouveaux", true, "Nouveautés " + Key),
                        Module("stars", true, "Vedettes " + Key),
                        Module("promotions", true, "Promos " + Key),
                        Module("liquidations", true, null),
                        Module("links", true, "Liens " + Key),
                        Module("codehtml", false, "Caché " + Key, "<p>html-inactif-" + Key + "</p>"),
                    },
                };
                // Each setting is stored as the JSON of the class the site reads it into.
                Site.SetSetting("_HomePageSettings", JsonConvert.SerializeObject(home));
                Site.SetSetting("_Banners", JsonConvert.SerializeObject(new[] { new Banner { Id = Guid.NewGuid(), ImageUrl = "/images/pos/banners/" + Key + ".jpg", IsImage = true, Url = "/fr/c/1", Title = new Bilingual("Soldes", "Sale") } }));
                // One French and one English info box: the French page must show only the fr one.
                Site.SetSetting("_InfoBoxes", JsonConvert.SerializeObject(new[] { new InfoBox { Id = 1, Lang = "fr", Title1 = "Boîte-fr-" + Key, UrlNavigation = "/fr/a", UrlImage = "/images/infobox/a.jpg" }, new InfoBox { Id = 2, Lang = "en", Title1 = "Box-en-" + Key } }));
                Site.SetSetting("_HomePageMessageFr", "<p>Message " + Key + "</p>");
                Site.SetSetting("Links", JsonConvert.SerializeObject(new[] { new Link { Title = new Bilingual("Lien " + Key, null), Url = new Bilingual("/fr/lien-" + Key, null) } }));
                // A high cap on new products, so the new product a test adds still shows among
                // those other tests added.
                Site.SetSetting("_NewProductCountMax", "500");
                // Restart so that the settings written above are read.
                Site.Restart();
            }
        }

        private readonly string _key;

        public HomePageTests(HomeSettings settings)
        {
            // Same key in every test of the class, since the fixture instance is shared.
            _key = settings.Key;
        }

        private static int AddProduct(Product product) => Site.Insert("products", JsonConvert.SerializeObject(product));

        /// <summary>
        /// A product created now with 5 units under inventory key 1, so it counts both as new and
        /// as in stock.
        /// </summary>
        private static Product InStock(string title, decimal price) =>
            new Product { TitleFr = title, Price = price, DateCreated = DateTime.Now, Inventories = new Dictionary<int, ProductInventory> { [1] = new ProductInventory { Qty = 5 } } };

        /// <summary>The card of the product on the page (its div, up to the next card or module).</summary>
        private static string Card(string html, int id)
        {
            // The card runs lazily from its div up to the next card's div, the end of the module,
            // or the end of the page; Singleline lets . cross line breaks. For id 42 the class
            // must end in product-42 followed by the quote, so product-421 does not match.
            var match = Regex.Match(html, "<div class=\"col-6 col-md-3 product[^\"]* product-" + id + "\">.*?(?=<div class=\"col-6 col-md-3 product|</div></div><div id='module|$)", RegexOptions.Singleline);
            Assert.True(match.Success, "no card for product " + id);
            return match.Value;
        }

        [Fact]
        public void HomePageShowsTheModulesOfItsSetting()
        {
            // A new, in-stock product for the nouveaux module; the promotion below applies to it.
            var idNew = AddProduct(InStock("Nouveau " + _key, 12.5m));
            var star = InStock("Vedette " + _key, 30m);
            // Created a year ago so it is not new, and marked favorite and starred today, so it
            // belongs to the stars module.
            star.DateCreated = DateTime.Now.AddYears(-1);
            star.IsFavorite = true;
            star.DateProductStar = DateTime.Now;
            var idStar = AddProduct(star);
            // A permanent 10 % promotion on the new product, feeding the promotions module.
            var promotion = new Promotion { Description = "Rabais d'été", DescriptionShort = "Été " + _key, Percentage = 10, IsPermanent = true, IdProducts = new HashSet<int> { idNew } };
            Site.Insert("Promotions", JsonConvert.SerializeObject(promotion));

            var response = Site.Get("/fr/");
            var html = Site.Text(response);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Whitespace is allowed around the title text inside the title tag.
            Assert.Matches("<title>\\s*Accueil " + _key + "\\s*</title>", html);
            Assert.Contains("<meta name=\"description\" content=\"Boutique " + _key + "\" />", html);
            Assert.Contains("<h1>Bienvenue " + _key + "</h1>", html);
            Assert.Contains("<img src=\"/images/pos/banners/" + _key + ".jpg\" alt=\"Soldes\"", html);
            Assert.Contains("Boîte-fr-" + _key, html);
            // The English info box must not appear on the French page.
            Assert.DoesNotContain("Box-en-" + _key, html);
            // The freeText module puts its title right before the _HomePageMessageFr setting's
            // HTML.
            Assert.Contains("<h2>Mot " + _key + "</h2><p>Message " + _key + "</p>", html);
            Assert.Contains("Nouveautés " + _key + "</a></h2>", html);
            Assert.Contains("Nouveau " + _key, Card(html, idNew));
            Assert.Contains("Vedette " + _key, Card(html, idStar));
            // The star product's card must not appear anywhere before the stars module, so it is
            // not listed among the new products; IndexOf must find the stars module for Substring
            // to work.
            Assert.DoesNotContain("product-" + idStar + "\">", html.Substring(0, html.IndexOf("id='module-stars'")));
            // Links to the promotions and clearance pages stand for those modules.
            Assert.Contains("<a href=\"/fr/Promos\">", html);
            Assert.Contains("Été " + _key, html);
            Assert.Contains("<a href=\"/fr/Liquidation\">", html);
            // Links are written into a script as JSON, the URL under a and the title under c.
            Assert.Contains("\"a\":\"/fr/lien-" + _key + "\",\"c\":\"Lien " + _key + "\"", html);
            // The new products, the star products and the free text are also handed to the page's
            // scripts as JS variables.
            Assert.Contains("var _newProducts = ", html);
            Assert.Contains("var _starProducts = ", html);
            Assert.Contains("var _freeText = {\"Title\":\"Mot " + _key + "\"", html);
        }

        [Fact]
        public void ADisabledModuleIsNotShownAndTheOthersFollowTheirOrder()
        {
            var html = Site.Text(Site.Get("/fr/"));

            Assert.DoesNotContain("html-inactif-" + _key, html);
            // A disabled module produces no container at all, not just an empty one.
            Assert.DoesNotContain("module-codehtml", html);
            // Modules whose containers are checked in order: each must appear after the one before
            // it in the HTML.
            var order = new[] { "html", "banner", "boxes", "freeText", "nouveaux", "stars" };
            for (var i = 1; i < order.Length; i++)
            {
                Assert.True(html.IndexOf("id='module-" + order[i - 1] + "'") < html.IndexOf("id='module-" + order[i] + "'"), order[i - 1] + " before " + order[i]);
            }
        }

        [Fact]
        public void HomePageWithoutModulesShowsItsTitle()
        {
            // The point-of-sale program's settings update (web service) changes the running site's setting.
            void Update(string value) => ClientsTests.Soap("SettingsUpdate", "<key>_HomePageSettings</key><value>" + System.Security.SecurityElement.Escape(value) + "</value>");
            // Keeps the raw setting to write it back afterwards.
            var saved = (string)Site.Scalar("select [value] from settings where [key] = '_HomePageSettings'");
            // A French title and null Modules: the page must still render, with its title.
            Update("{\"title\":{\"Fr\":\"Sans modules " + _key + "\"},\"Modules\":null}");
            try
            {
                var response = Site.Get("/fr/");
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Matches("<title>\\s*Sans modules " + _key + "\\s*</title>", Site.Text(response));
            }
            finally
            {
                // Restores through the same web service, so the running site takes it back without
                // a restart for the other tests of the class.
                Update(saved);
            }
        }

        [Fact]
        public void ProductCardsShowThePromotionRebateAndTheStockState()
        {
            var idPromo = AddProduct(InStock("En promo " + _key, 20m));
            // 20 % off 20.00 gives 16.00, the discounted price the card must show.
            Site.Insert("Promotions", JsonConvert.SerializeObject(new Promotion { Description = "Vingt pour cent", DescriptionShort = "-20 % " + _key, Percentage = 20, IsPermanent = true, IdProducts = new HashSet<int> { idPromo } }));
            // No inventory at all, so the card is out of stock.
            var idOut = AddProduct(new Product { TitleFr = "Épuisé " + _key, Price = 8m, DateCreated = DateTime.Now });
            // Disabled status: its add-to-cart call gets a third argument, true.
            var idGone = AddProduct(new Product { TitleFr = "Fin de série " + _key, Price = 8m, DateCreated = DateTime.Now, Status = ProductStatus.Disabled });
            // Pre-order available in 20 days, so the card shows the availability date.
            var idLater = AddProduct(new Product { TitleFr = "Bientôt " + _key, Price = 8m, DateCreated = DateTime.Now, PreOrder = true, AvailableAt = DateTime.Today.AddDays(20) });

            var html = Site.Text(Site.Get("/fr/"));

            var promo = Card(html, idPromo);
            // The original price struck out, then the discounted one; [.,] accepts either decimal
            // separator the culture writes.
            Assert.Matches("<del class=\"price-original\">[^<]*20[.,]00[^<]*</del> <span class=\"price-discount\" itemprop=\"price\" value=\"16[.,]00\">[^<]*16[.,]00[^<]*</span>", promo);
            Assert.Contains("-20 % " + _key, promo);
            Assert.Contains("onclick=\"addToCart(" + idPromo + ", this)\"", promo);
            Assert.DoesNotContain("En rupture de stock", promo);

            var outOfStock = Card(html, idOut);
            Assert.Contains("En rupture de stock", outOfStock);
            // An out-of-stock card still offers add-to-cart, with no extra argument, and no struck
            // price.
            Assert.Contains("onclick=\"addToCart(" + idOut + ", this)\"", outOfStock);
            Assert.DoesNotContain("price-original", outOfStock);

            Assert.Contains("onclick=\"addToCart(" + idGone + ", this, true)\"", Card(html, idGone));

            Assert.Contains("Précommande : disponible le", Card(html, idLater));
        }

        [Fact]
        public void MasterPageMenuListsTheActiveTopCategories()
        {
            // Four categories under parent 1: only this active one of the default type belongs in
            // the menu; its child, the inactive one and the Type 1 one do not.
            var idTop = Site.Insert("category", "{\"TitleFr\":\"Rayon " + _key + "\",\"IdParent\":1}");
            Site.Insert("category", "{\"TitleFr\":\"Sous-rayon " + _key + "\",\"IdParent\":" + idTop + "}");
            Site.Insert("category", "{\"TitleFr\":\"Fermé " + _key + "\",\"IdParent\":1,\"Active\":false}");
            Site.Insert("category", "{\"TitleFr\":\"Marque " + _key + "\",\"IdParent\":1,\"Type\":1}");

            // The login page needs no sign-in and uses the public master page that holds the menu.
            var response = Site.Get("/fr/Login.aspx");
            // Only the menu's nav is searched, so the same titles elsewhere on the page do not
            // count.
            var menu = Regex.Match(Site.Text(response), "<nav class=\"menu-categories\">.*?</nav>", RegexOptions.Singleline).Value;

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var link = Regex.Match(menu, "<li class=\"category-" + idTop + "\"><a href=\"([^\"]+)\">Rayon " + _key + "</a></li>");
            Assert.True(link.Success, menu);
            // The link must lead to a page that opens, not just be present.
            Assert.Equal(HttpStatusCode.OK, Site.Get(link.Groups[1].Value).StatusCode);
            Assert.DoesNotContain("Sous-rayon " + _key, menu);
            Assert.DoesNotContain("Fermé " + _key, menu);
            Assert.DoesNotContain("Marque " + _key, menu);
        }
    }
}
