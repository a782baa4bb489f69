/*
 * Signs in with one permission at a time and drives the admin pages that edit banners, info boxes,
 * home page texts, generic pages, portfolios, custom texts, the favicon, custom CSS and scripts,
 * brands and stickers. Each test then checks the settings table, the written files and the public
 * pages. HomeSettings runs once for the class before any test: it writes the home layout, the
 * portfolio mode and the analytics settings, then restarts the site so it reads them. Its Key tags
 * everything the tests create, so assertions pick out this run's items. PostWithFile replays a Web
 * Forms post with hidden fields and a file, and AssertRefused checks the redirect that a missing
 * permission gives.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Oblelor;
using Pos.Shared;
using WebSite.Models;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The admin pages with which an employee shapes what the public shop shows (issue 10).</summary>
    public class AdminContentTests : IClassFixture<AdminContentTests.HomeSettings>
    {
        /// <summary>A home page with the modules these pages feed, the portfolio module in select-only mode and the analytics tags; the site started again to read them.</summary>
        public class HomeSettings
        {
            /// <summary>
            /// Eight hex digits from a new GUID, shared by every test through the constructor.
            /// </summary>
            public readonly string Key = Guid.NewGuid().ToString("N").Substring(0, 8);

            public HomeSettings()
            {
                // Each module is enabled and gets a French title tagged with Key and no English
                // one.
                HomePageSetting.HomePagePageModule Module(string name, string title) =>
                    new HomePageSetting.HomePagePageModule { Name = name, Enable = true, Title = new Bilingual(title, null) };
                var home = new HomePageSetting
                {
                    Modules = new List<HomePageSetting.HomePagePageModule>
                    {
                        Module("banner", null), Module("boxes2", "Boîtes2 " + Key), Module("freeText", "Mot " + Key), Module("CommentVendre", "Vendre " + Key),
                    },
                };
                // The layout holds four modules in this order, which the layout test reads back.
                Site.SetSetting("_HomePageSettings", JsonConvert.SerializeObject(home));
                // A null banner setting is what makes the configure page print "var
                // _homepageBanners = null;".
                Site.SetSetting("_homepageBanners", null);
                // CanCreate false is the select-only mode, in which the portfolio page without an
                // id opens the first portfolio.
                Site.SetSetting("_ModulePortfolioSettings", "{\"Enable\":true,\"CanCreate\":false}");
                // The analytics id and the pixel id are tagged with Key so the master page test
                // can find the exact tags.
                Site.SetSetting("GoogleAnalytics", "G-" + Key);
                Site.SetSetting("FacebookPixel", Key);
                // Settings are read at start, so the site is restarted after writing them.
                Site.Restart();
            }
        }

        private readonly string _key;

        public AdminContentTests(HomeSettings settings)
        {
            // xUnit hands the same fixture instance to every test of the class.
            _key = settings.Key;
        }

        /// <summary>
        /// A missing permission redirects to the admin login with a ReturnUrl. A null Location
        /// makes StartsWith fail.
        /// </summary>
        private static void AssertRefused(HttpResponseMessage response) =>
            Assert.StartsWith("/admin/Login.aspx?ReturnUrl=", response.Headers.Location?.ToString());

        /// <summary>
        /// Returns the value of a settings key, or null when the row is missing or the value is not
        /// a string.
        /// </summary>
        private static string Setting(string key) => Site.Scalar("select [value] from settings where [key] = @k", new SqlParameter("@k", key)) as string;

        /// <summary>
        /// Draws a solid-colour PNG of the given size, enough for the upload paths that resize or
        /// re-encode images.
        /// </summary>
        private static byte[] Png(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.SteelBlue);
                }
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads one double-quoted attribute, preceded by whitespace, from a single tag and
        /// HTML-decodes it. It returns null when the attribute is absent, so an input without a
        /// type counts as not hidden.
        /// </summary>
        private static string Attribute(string tag, string name)
        {
            var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        /// <summary>Posts the Web Forms page as a browser does, with a file in the upload control of the given ID.</summary>
        private static HttpResponseMessage PostWithFile(HttpClient client, string path, Dictionary<string, string> fieldsById, string buttonId, string fileId, string fileName, byte[] file)
        {
            // The form is fetched first so its hidden fields, such as the view state, are posted
            // back as the page expects.
            var html = client.GetStringAsync(path).Result;
            var inputs = Regex.Matches(html, "<(input|select|textarea)[^>]*>").Cast<Match>().Select(m => m.Value).ToList();
            // Maps a control ID to its rendered name: the ID itself, or a name ending with "$"
            // plus the ID inside naming containers. First throws when no input carries it, so a
            // misspelt ID fails the test.
            string NameOf(string id) => inputs.Select(t => Attribute(t, "name")).First(n => n != null && (n == id || n.EndsWith("$" + id)));
            var content = new MultipartFormDataContent();
            // Hidden inputs start the field set, and a missing value posts as empty. A repeated
            // hidden name would make ToDictionary throw.
            var values = inputs.Where(t => Attribute(t, "type") == "hidden").ToDictionary(t => Attribute(t, "name"), t => Attribute(t, "value") ?? "");
            foreach (var field in fieldsById)
            {
                values[NameOf(field.Key)] = field.Value;
            }
            // A value under the button's name tells the page which button was clicked.
            values[NameOf(buttonId)] = "ok";
            foreach (var value in values)
            {
                content.Add(new StringContent(value.Value), value.Key);
            }
            // With a null file no part is added, which the edit without a new image needs.
            if (file != null)
            {
                content.Add(new ByteArrayContent(file), NameOf(fileId), fileName);
            }
            return client.PostAsync(path, content).Result;
        }

        private static HttpResponseMessage PostJson(HttpClient client, string path, object body) =>
            client.PostAsync(path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result;

        /// <summary>
        /// A missing setting reads as an empty list.
        /// </summary>
        private static List<Banner> Banners() => JsonConvert.DeserializeObject<List<Banner>>(Setting("_Banners") ?? "[]");

        private Guid AddBanner(HttpClient client, string title)
        {
            PostWithFile(client, "/admin/BannersPage.aspx", new Dictionary<string, string> { ["txtBannerLink"] = "/fr/" + title, ["txtNewBannerTitleFr"] = title },
                "cmdAddBanner", "FileUploadBannerImage", title + ".png", Png(2400, 600));
            // Single fails if the title matches no banner or more than one, so each title must be
            // unique.
            return Banners().Single(b => b.Title.Fr == title).Id;
        }

        [Fact]
        public void BannerIsAddedShownAndDeleted()
        {
            // ALLOW_CONFIG opens the banner page; GeneralManagement, used below, does not.
            var client = Site.SignedIn(Permission.ALLOW_CONFIG);
            var title = "Bannière " + _key;
            var id = AddBanner(client, title);

            // The first banner is the one just added, since a new banner goes first.
            var banner = Banners().First();
            Assert.Equal(id, banner.Id);
            Assert.Equal("/fr/" + title, banner.Url);
            Assert.True(banner.IsImage);
            var file = File.ReadAllBytes(Path.Combine(Site.Root, "src", banner.ImageUrl.TrimStart('/')));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, file.Take(2).ToArray()); // re-encoded as JPEG
            using (var image = Image.FromStream(new MemoryStream(file)))
            {
                // The 2400-pixel-wide upload is stored 1920 wide.
                Assert.Equal(1920, image.Width);
            }
            Assert.StartsWith("/images/pos/banners/", banner.ImageUrl);
            // The home page HTML holds the attribute-encoded image URL.
            Assert.Contains(HttpUtility.HtmlAttributeEncode(banner.ImageUrl), Site.Get("/fr/").Content.ReadAsStringAsync().Result);
            Assert.Contains(title, Site.Text(client.GetAsync("/admin/BannersPage.aspx").Result));

            var refused = Site.SignedIn(Permission.GeneralManagement);
            AssertRefused(refused.GetAsync("/admin/BannersPage.aspx?action=delete&id=" + id).Result);
            // The refused delete leaves the banner in place.
            Assert.Contains(Banners(), b => b.Id == id);

            // A permitted delete redirects back to the banner page.
            Assert.Equal("/admin/BannersPage.aspx", client.GetAsync("/admin/BannersPage.aspx?action=delete&id=" + id).Result.Headers.Location.ToString());
            Assert.DoesNotContain(Banners(), b => b.Id == id);
        }

        [Fact]
        public void BannerOrderAfterUpAndDown()
        {
            var client = Site.SignedIn(Permission.ALLOW_CONFIG);
            var a = AddBanner(client, "A " + _key);
            var b = AddBanner(client, "B " + _key);
            var c = AddBanner(client, "C " + _key);
            List<Guid> Mine() => Banners().Select(x => x.Id).Where(x => x == a || x == b || x == c).ToList();
            Assert.Equal(new[] { c, b, a }, Mine()); // a new banner comes first

            // down moves c one place later: c, b, a becomes b, c, a.
            client.GetAsync("/admin/BannersPage.aspx?action=down&id=" + c).Wait();
            Assert.Equal(new[] { b, c, a }, Mine());
            // up moves a one place earlier: b, c, a becomes b, a, c.
            client.GetAsync("/admin/BannersPage.aspx?action=up&id=" + a).Wait();
            Assert.Equal(new[] { b, a, c }, Mine());
        }

        [Fact]
        public void InfoBoxIsAddedEditedShownAndDeleted()
        {
            var client = Site.SignedIn(Permission.OnlineConfigInfoBox);
            // Set 2 of the info boxes, stored under "_InfoBoxes2" as the Boxes helper reads it.
            var page = "/admin/HomePageInfoBox.aspx?set=2";
            var fileName = "boite-" + _key + ".png";
            PostWithFile(client, page, new Dictionary<string, string> { ["txtTitle1"] = "Boîte " + _key, ["txtUrl"] = "/fr/b", ["txtDisplayOrder"] = "1" },
                "cmdSaveBox", "file", fileName, Png(40, 40));
            var box = InfoBox(2, "Boîte " + _key);
            // The uploaded file keeps its name under /images/infobox.
            Assert.Equal("/images/infobox/" + fileName, box.UrlImage);
            Assert.True(File.Exists(Path.Combine(Site.Root, "src", "images", "infobox", fileName)));
            Assert.Equal("fr", box.Lang);

            var image = File.ReadAllBytes(Path.Combine(Site.Root, "src", "images", "infobox", fileName));
            // A second box uploaded under the same file name must not overwrite the first image;
            // its own image lands at another path, checked next.
            PostWithFile(client, page, new Dictionary<string, string> { ["txtTitle1"] = "Autre " + _key }, "cmdSaveBox", "file", fileName, Png(20, 20));
            var other = InfoBox(2, "Autre " + _key);
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(Site.Root, "src", "images", "infobox", fileName))); // the first box keeps its image
            Assert.True(File.Exists(Path.Combine(Site.Root, "src", other.UrlImage.TrimStart('/'))));
            // A file with an .aspx name is not written among the images.
            PostWithFile(client, page, new Dictionary<string, string> { ["txtTitle1"] = "Page " + _key }, "cmdSaveBox", "file", "page-" + _key + ".aspx", Encoding.UTF8.GetBytes("bonjour"));
            Assert.False(File.Exists(Path.Combine(Site.Root, "src", "images", "infobox", "page-" + _key + ".aspx")));

            // Quotes and angle brackets in the title test the encoding on both the public and the
            // admin page.
            var title = "Modifiée \"l'été\" <" + _key + ">";
            // Posting txtMessageBoxId without a file edits the existing box, keeping its id and
            // image.
            PostWithFile(client, page, new Dictionary<string, string> { ["txtMessageBoxId"] = box.Id.ToString(), ["txtTitle1"] = title, ["txtTitle2"] = "Sous-titre", ["txtUrl"] = "/fr/m?a='b'", ["txtDisplayOrder"] = "1" }, "cmdSaveBox", null, null, null);
            var edited = InfoBox(2, title);
            Assert.Equal(box.Id, edited.Id);
            Assert.Equal(box.UrlImage, edited.UrlImage);
            // The public home page shows the title HTML-encoded.
            Assert.Contains(HttpUtility.HtmlEncode(title), Site.Get("/fr/").Content.ReadAsStringAsync().Result);
            var admin = client.GetAsync(page).Result.Content.ReadAsStringAsync().Result;
            string Js(string text) => HttpUtility.JavaScriptStringEncode(text);
            // Once the onclick is HTML-decoded, each string argument must be
            // JavaScript-string-encoded, so quotes in the URL or title cannot end the literal.
            Assert.Equal($"InfoBoxEdit({box.Id}, 'fr', '{Js("/fr/m?a='b'")}', '{Js(title)}', 'Sous-titre', 1)",
                HttpUtility.HtmlDecode(Regex.Match(admin, "onclick=\"(InfoBoxEdit\\(" + box.Id + ",[^\"]*)\"").Groups[1].Value));
            client.GetAsync(page + "&delete=" + other.Id).Wait();

            // ALLOW_CONFIG cannot delete boxes; OnlineConfigInfoBox can.
            AssertRefused(Site.SignedIn(Permission.ALLOW_CONFIG).GetAsync(page + "&delete=" + box.Id).Result);
            client.GetAsync(page + "&delete=" + box.Id).Wait();
            Assert.DoesNotContain(Boxes(2), x => x.Id == box.Id);
        }

        /// <summary>
        /// Set 1 reads "_InfoBoxes"; any other n reads "_InfoBoxes" followed by n.
        /// </summary>
        private static List<InfoBox> Boxes(int set) => JsonConvert.DeserializeObject<List<InfoBox>>(Setting(set == 1 ? "_InfoBoxes" : "_InfoBoxes" + set) ?? "[]");

        /// <summary>
        /// Single requires titles to be unique within the set.
        /// </summary>
        private static InfoBox InfoBox(int set, string title) => Boxes(set).Single(b => b.Title1 == title);

        [Fact]
        public void InfoBoxIdIsOneThenTheHighestPlusOne()
        {
            var client = Site.SignedIn(Permission.OnlineConfigInfoBox);
            // A random set number gives a list that no other run has likely used, so ids start
            // from 1.
            var set = new Random().Next(100, 1000000);
            var page = "/admin/HomePageInfoBox.aspx?set=" + set;
            void Add(string title) => WebForm.Post(client, page, new Dictionary<string, string> { ["txtTitle1"] = title }, "cmdSaveBox");

            Add("un");
            Add("deux");
            Assert.Equal(1, InfoBox(set, "un").Id);
            Assert.Equal(2, InfoBox(set, "deux").Id);
            client.GetAsync(page + "&delete=1").Wait();
            Add("trois");
            // After 1 is deleted the highest id left is 2, so "trois" gets 3: not 2, the count
            // plus one, and not the freed 1.
            Assert.Equal(3, InfoBox(set, "trois").Id);
            Assert.Equal(new[] { 2, 3 }, Boxes(set).Select(b => b.Id).OrderBy(i => i));
        }

        [Fact]
        public void HomePageMessageIsSavedToTheSettingsTheHomePageReads()
        {
            var client = Site.SignedIn(Permission.GeneralManagement);
            // Without an id, the editor writes the general message to the two settings.
            WebForm.Post(client, "/admin/HomePageMessageEditor.aspx", new Dictionary<string, string> { ["txtMessageFr"] = "Bonjour " + _key, ["txtMessageEn"] = "Hello " + _key }, "cmdSave");
            Assert.Equal("Bonjour " + _key, Setting("_HomePageMessageFr"));
            Assert.Equal("Hello " + _key, Setting("_HomePageMessageEn"));

            // With id=CommentVendre, the text goes into that module's Data in the layout setting
            // as bilingual JSON, and the general message stays as it was.
            WebForm.Post(client, "/admin/HomePageMessageEditor.aspx?id=CommentVendre", new Dictionary<string, string> { ["txtMessageFr"] = "Vendez " + _key, ["txtMessageEn"] = "Sell " + _key }, "cmdSave");
            var module = JsonConvert.DeserializeObject<HomePageSetting>(Setting("_HomePageSettings")).Modules.Single(m => m.Name == "CommentVendre");
            Assert.Equal("Vendez " + _key, Bilingual.FromJson(module.Data).Fr);
            Assert.Equal("Bonjour " + _key, Setting("_HomePageMessageFr"));
            Assert.Contains("Vendez " + _key, Site.Text(client.GetAsync("/admin/HomePageMessageEditor.aspx?id=CommentVendre").Result));

            // The home page shows both texts because the fixture enabled the module.
            var home = Site.Text(Site.Get("/fr/"));
            Assert.Contains("Bonjour " + _key, home);
            Assert.Contains("Vendez " + _key, home);

            // ALLOW_CONFIG cannot reach the editor; GeneralManagement can.
            AssertRefused(Site.SignedIn(Permission.ALLOW_CONFIG).GetAsync("/admin/HomePageMessageEditor.aspx").Result);
        }

        [Fact]
        public void HomePageLayoutShowsItsModulesAndBanners()
        {
            var page = Site.Text(Site.SignedIn(Permission.ALLOW_CONFIG).GetAsync("/admin/ConfigureHomePage.aspx").Result);
            // The layout JSON sits between "var homepageSettings = " and the next ";var ", and the
            // lazy match stops at the first such end.
            var settings = JsonConvert.DeserializeObject<HomePageSetting>(Regex.Match(page, "var homepageSettings = (.*?);var ").Groups[1].Value);
            Assert.Equal(new[] { "banner", "boxes2", "freeText", "CommentVendre" }, settings.Modules.Select(m => m.Name));
            Assert.Contains("var _BannerFullWidthTag = false;", page);
            Assert.Contains("var _homepageBanners = null;", page);
        }

        [Fact]
        public void GenericPageIsCreatedThenOpened()
        {
            var client = Site.SignedIn(Permission.ALLOW_CONFIG);
            var created = WebForm.Post(client, "/admin/GenericPageEditor.aspx", new Dictionary<string, string>(), "cmdAddNew");
            // The new page's id comes from the redirect, with or without "/admin/" before the
            // editor name.
            var id = int.Parse(Regex.Match(created.Headers.Location.ToString(), "^(/admin/)?GenericPageEditor.aspx\\?id=(\\d+)$").Groups[2].Value);
            Assert.Contains("\"Visible\":true", Encoding.UTF8.GetString((byte[])Site.Scalar("select data from GenericPages where id = @id", new SqlParameter("@id", id))));

            var page = client.GetAsync("/admin/GenericPageEditor.aspx?id=" + id).Result.Content.ReadAsStringAsync().Result;
            // The editor embeds both the page itself and the list of pages, each holding its id.
            Assert.Matches("var _genericPage = \\{[^;]*\"Id\":" + id + "\\b", page);
            Assert.Matches("var _pages = \\[[^;]*\"Id\":" + id + "\\b", page);

            AssertRefused(Site.SignedIn(Permission.GeneralManagement).GetAsync("/admin/GenericPageEditor.aspx?id=" + id).Result);
        }

        [Fact]
        public void PortfolioIsShownAndSelectOnlyModeOpensTheFirst()
        {
            var client = Site.SignedIn(Permission.GeneralManagement);
            var id = Site.Insert("Portfolios", "{\"Title\":{\"Fr\":\"Portfolio " + _key + "\"}}");
            var page = client.GetAsync("/admin/Portfolio.aspx?id=" + id).Result.Content.ReadAsStringAsync().Result;
            Assert.Matches("var _portfolio = \\{[^;]*Portfolio " + _key, page);
            Assert.Contains("Portfolio " + _key, Regex.Match(page, "var _portfolios = .*").Value);
            Assert.Contains("var _portfolioSettings = {\"Enable\":true,\"CanCreate\":false};", page);

            // Without an id, the page redirects to the lowest portfolio id, as select-only mode
            // requires.
            var first = Site.Count("select min(id) from Portfolios");
            Assert.Matches("^(/admin/)?Portfolio.aspx\\?id=" + first + "$", client.GetAsync("/admin/Portfolio.aspx").Result.Headers.Location.ToString());

            // ALLOW_CONFIG is refused; GeneralManagement opens the page.
            AssertRefused(Site.SignedIn(Permission.ALLOW_CONFIG).GetAsync("/admin/Portfolio.aspx?id=" + id).Result);
        }

        /// <summary>
        /// The cart page, read anonymously, shows the ContinueShopping text.
        /// </summary>
        private static string Cart() => Site.Text(Site.Get("/fr/POS_Sommaire.aspx"));

        /// <summary>
        /// The body for the custom text save endpoint. A null text sets IsDeleted and an empty one
        /// does not; the flag chooses the slot whose text gives way to the shop's own.
        /// </summary>
        private static object Entry(string text, bool forOblelor = false) =>
            new { Code = "ContinueShopping", ForOblelor = forOblelor, Text = new Bilingual(text, null), IsDeleted = text == null };

        [Fact]
        public void CustomTextIsListedSavedAndRemoved()
        {
            var client = Site.SignedIn(Permission.UpdateTexts);
            try
            {
                // The endpoint answers "true" and stores the entry in _CustomTextsServer, and the
                // anonymous cart shows it at once.
                Assert.Equal("true", PostJson(client, "/admin/api/dictionary/custom/save", Entry("Magasiner encore " + _key)).Content.ReadAsStringAsync().Result);
                Assert.Contains("Magasiner encore " + _key, Setting("_CustomTextsServer"));
                Assert.Contains("Magasiner encore " + _key, Cart());

                var page = client.GetAsync("/admin/config/Text.aspx").Result.Content.ReadAsStringAsync().Result;
                Assert.Matches("\"Code\":\"ContinueShopping\"[^}]*\"Text\":\\{\"Fr\":\"Magasiner encore " + _key, page);
                Assert.Contains("\"Code\":\"AddToCart\"", page);

                AssertRefused(Site.SignedIn(Permission.ALLOW_CONFIG).GetAsync("/admin/config/Text.aspx").Result);
                // Without a session, the save does not succeed.
                Assert.NotEqual(HttpStatusCode.OK, PostJson(Site.Client(), "/admin/api/dictionary/custom/save", Entry("Volé")).StatusCode);
            }
            finally
            {
                // The finally deletes the entry even after a failed assertion, so other tests see
                // the default text again.
                PostJson(client, "/admin/api/dictionary/custom/save", Entry(null));
            }
            Assert.DoesNotContain("Magasiner encore " + _key, Setting("_CustomTextsServer"));
            Assert.Contains("Continuer à magasiner", Cart());
        }

        [Fact]
        public void CustomTextTakesThePlaceOfTheOriginal()
        {
            var client = Site.SignedIn(Permission.UpdateTexts);
            try
            {
                PostJson(client, "/admin/api/dictionary/custom/save", Entry("Oblelor " + _key, forOblelor: true));
                Assert.Contains("Oblelor " + _key, Cart());
                PostJson(client, "/admin/api/dictionary/custom/save", Entry("Boutique " + _key));
                Assert.Contains("Boutique " + _key, Cart()); // the shop's own text over Oblelor's
                PostJson(client, "/admin/api/dictionary/custom/save", Entry(""));
                Assert.Contains("Oblelor " + _key, Cart()); // an empty text removes the shop's own
            }
            finally
            {
                // Both slots are deleted afterwards, which brings back the default text.
                PostJson(client, "/admin/api/dictionary/custom/save", Entry(null));
                PostJson(client, "/admin/api/dictionary/custom/save", Entry(null, forOblelor: true));
            }
            Assert.Contains("Continuer à magasiner", Cart());
        }

        [Fact]
        public void FaviconIsUploadedLinkedAndTurnedOff()
        {
            var client = Site.SignedIn(Permission.Settings);
            Assert.Contains("var _faviconSetting = ", client.GetAsync("/admin/config/Favicon.aspx").Result.Content.ReadAsStringAsync().Result);
            // Uploads a multipart part named "file"; the answer is the new favicon setting.
            var upload = new MultipartFormDataContent { { new ByteArrayContent(Png(64, 64)), "file", "icone.png" } };
            var setting = JsonConvert.DeserializeObject<Dictionary<string, object>>(client.PostAsync("/admin/favicon/upload", upload).Result.Content.ReadAsStringAsync().Result);
            Assert.Equal(true, setting["IsEnable"]);
            Assert.Contains("\"IsEnable\":true", Setting("_Favicon"));

            var home = Site.Get("/fr/").Content.ReadAsStringAsync().Result;
            var href = Regex.Match(home, "<link rel=\"icon\" type=\"image/png\" sizes=\"32x32\" href=\"([^\"]+)\"").Groups[1].Value;
            // The link carries the setting's Version as a query value.
            Assert.Equal("/images/favicon/favicon-32.png?v=" + setting["Version"], href);
            using (var icon = Image.FromStream(Site.Get(href).Content.ReadAsStreamAsync().Result))
            {
                Assert.Equal(32, icon.Width);
            }
            Assert.Equal(new byte[] { 0, 0, 1, 0, 3, 0 }, Site.Get("/favicon.ico").Content.ReadAsByteArrayAsync().Result.Take(6).ToArray()); // an icon of three sizes
            Assert.Contains("<link rel=\"icon\"", client.GetAsync("/admin/config/Favicon.aspx").Result.Content.ReadAsStringAsync().Result);

            // Remove answers with the setting switched off, and the home page then links no icon.
            Assert.Contains("\"IsEnable\":false", client.PostAsync("/admin/favicon/remove", new StringContent("")).Result.Content.ReadAsStringAsync().Result);
            Assert.DoesNotContain("<link rel=\"icon\"", Site.Get("/fr/").Content.ReadAsStringAsync().Result);

            AssertRefused(Site.SignedIn(Permission.ALLOW_CONFIG).GetAsync("/admin/config/Favicon.aspx").Result);
            // Without a session, remove does not succeed.
            Assert.NotEqual(HttpStatusCode.OK, Site.Client().PostAsync("/admin/favicon/remove", new StringContent("")).Result.StatusCode);
        }

        [Fact]
        public void CustomCssIsShownSavedAndDeleted()
        {
            var client = Site.SignedIn(Permission.ALLOW_CONFIG);
            var css = "body { color: #" + _key.Substring(0, 6) + "; }";
            // type=css&file=invoice writes the invoice stylesheet verbatim.
            Assert.Equal("true", client.PostAsync("/admin/api/editor/save?type=css&file=invoice", new StringContent(css)).Result.Content.ReadAsStringAsync().Result);
            Assert.Equal(css, File.ReadAllText(Path.Combine(Site.Root, "src", "css", "oblelor-custom-invoice.css")));

            var page = Site.Text(client.GetAsync("/admin/config/FileEditor.aspx?type=css&file=invoice").Result);
            Assert.Contains(css, page);
            Assert.Contains("Feuille de style ajoutée aux factures web", page);
            // Markup inside a script string checks that the editor shows the script escaped.
            var js = "el.innerHTML = '<p>' + n + '</p>';";
            client.PostAsync("/admin/api/editor/save?type=js", new StringContent(js)).Wait();
            var editor = client.GetAsync("/admin/config/FileEditor.aspx?type=js").Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("JavaScript ajouter au site web", editor);
            Assert.Contains(HttpUtility.HtmlEncode(js), editor); // shown as text, not as markup
            // An empty save clears the site script again.
            client.PostAsync("/admin/api/editor/save?type=js", new StringContent("")).Wait();

            Assert.NotEqual(HttpStatusCode.OK, Site.Client().PostAsync("/admin/api/editor/save?type=css&file=invoice", new StringContent("x")).Result.StatusCode);
            client.PostAsync("/admin/api/editor/save?type=css&file=invoice", new StringContent("")).Wait();
            // Saving empty content removes the file rather than leaving an empty one.
            Assert.False(File.Exists(Path.Combine(Site.Root, "src", "css", "oblelor-custom-invoice.css")));
        }

        [Fact]
        public void MasterPagesLinkTheirScriptsStylesAndTagsAndEachFileIsServed()
        {
            var client = Site.SignedIn(Permission.ALLOW_CONFIG);
            var css = "header { color: #" + _key.Substring(0, 6) + "; }";
            // The custom CSS and script are saved first so their links appear on the pages
            // checked.
            client.PostAsync("/admin/api/editor/save?type=css", new StringContent(css)).Wait();
            client.PostAsync("/admin/api/editor/save?type=js", new StringContent("var custom" + _key + ";")).Wait();
            try
            {
                foreach (var path in new[] { "/fr/", "/fr/Inscription.aspx", "/admin/stickerEditor/StickerEditorPage.aspx" })
                {
                    var html = client.GetStringAsync(path).Result;
                    // Collects the root-relative src and href of script and link tags; the [^/"]
                    // after the first slash skips protocol-relative addresses.
                    var urls = Regex.Matches(html, "<(?:script|link)\\s[^>]*(?:src|href)=\"(/[^/\"][^\"]*)\"").Cast<Match>().Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).ToList();
                    Assert.Contains("/js/jquery.min.js", urls);
                    // Every collected file must answer 200, and the failure message names the page
                    // and the URL.
                    urls.ForEach(url => Assert.True(client.GetAsync(url).Result.StatusCode == HttpStatusCode.OK, path + " links " + url));
                }
                var home = Site.Get("/fr/").Content.ReadAsStringAsync().Result;
                // Expects the main script, then the custom CSS, then the custom script, each with
                // a numeric version.
                Assert.Matches("(?s)/js/oblelor.js.*/css/oblelor-custom.css\\?v=\\d+.*/js/oblelor-custom.js\\?v=\\d+", home);
                Assert.Equal(css, Site.Get("/css/oblelor-custom.css").Content.ReadAsStringAsync().Result);
                Assert.Contains("function gtag(){dataLayer.push(arguments);} gtag('js', new Date()); gtag('config', \"G-" + _key + "\");", home);
                Assert.Contains("fbq('init', \"" + _key + "\");", home);
            }
            finally
            {
                client.PostAsync("/admin/api/editor/save?type=css", new StringContent("")).Wait();
                client.PostAsync("/admin/api/editor/save?type=js", new StringContent("")).Wait();
            }
            // Once both files are emptied, no custom link remains on the home page.
            Assert.DoesNotContain("oblelor-custom", Site.Get("/fr/").Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void BrandsAreListedAndCategoriesOpen()
        {
            var client = Site.SignedIn(Permission.EDIT_BRAND);
            // Seeds a brand, a supplier and an ordinary category under parent 1.
            var brand = Site.Insert("category", JsonConvert.SerializeObject(new { TitleFr = "Marque " + _key, Type = CategoryType.Brand }));
            var supplier = Site.Insert("category", JsonConvert.SerializeObject(new { TitleFr = "Fournisseur " + _key, Type = CategoryType.Supplier }));
            var category = Site.Insert("category", JsonConvert.SerializeObject(new { TitleFr = "Rayon " + _key, IdParent = 1 }));
            Assert.Equal(HttpStatusCode.OK, client.GetAsync("/admin/Brands.aspx").Result.StatusCode);
            // The listing handler returns brands and suppliers but not plain categories.
            var ids = JsonConvert.DeserializeObject<List<Category>>(client.GetStringAsync("/BrandsListingHandler").Result).Select(c => c.Id).ToList();
            Assert.Contains(brand, ids);
            Assert.Contains(supplier, ids);
            Assert.DoesNotContain(category, ids);

            AssertRefused(Site.SignedIn(Permission.ALLOW_CONFIG).GetAsync("/admin/Brands.aspx").Result);
            // Anonymous requests to the handler do not succeed.
            Assert.NotEqual(HttpStatusCode.OK, Site.Get("/BrandsListingHandler").StatusCode);
            Assert.Contains("<h1>Catégories</h1>", Site.Text(client.GetAsync("/admin/Categories.aspx").Result));
        }

        [Fact]
        public void StickerDesignerHandsItsScriptTheStickersAndWhatTheyShow()
        {
            var sticker = Site.Insert("stickers", "{\"Name\":\"Étiquette " + _key + "\"}");
            Site.Insert("taxes", "{\"TaxCode\":\"W\",\"Name\":\"Générale " + _key + "\"}");
            // This tax has a Match value, which keeps it out of _taxes below.
            Site.Insert("taxes", "{\"TaxCode\":\"Y\",\"Name\":\"Régionale " + _key + "\",\"Match\":\"QC\"}");
            var page = Site.SignedIn(Permission.ALLOW_CONFIG).GetAsync("/admin/stickerEditor/StickerEditorPage.aspx").Result.Content.ReadAsStringAsync().Result;
            // Takes the text after "var name = " up to the first ";" that is followed by "var " or
            // "//".
            string Variable(string name) => Regex.Match(page, "var " + name + " = (.*?);(var |//)").Groups[1].Value;

            Assert.Matches("\"Name\":\"Étiquette " + _key + "\"[^}]*\"Id\":" + sticker + "}", Variable("_stickers"));
            Assert.Contains("Générale " + _key, Variable("_taxes"));
            Assert.DoesNotContain("Régionale " + _key, Variable("_taxes"));
            // The unit list must match exactly, ids 0 to 3 in order.
            Assert.Equal("[{\"Id\":0,\"Name\":\"original\"},{\"Id\":1,\"Name\":\"kilogram\"},{\"Id\":2,\"Name\":\"gram\"},{\"Id\":3,\"Name\":\"unité\"}]", Variable("_bulkUnitInfos"));
            Assert.StartsWith("[{\"k\":", Variable("_groups"));
            Assert.Contains("\"TextField1\":\"Texte 1\"", page);
            Assert.Contains("<script src=\"/admin/stickerEditor/StickerEditor.js?v=", page);
        }
    }
}
