/*
 * Exercises the admin import pages under admin/import. Each test builds an export in that source's
 * own column layout, posts it, and then checks the rows the page wrote by reading the products,
 * customer, category, attributs, OrderLine, credit and gift tables. Post and PostFiles replay a
 * WebForms postback: they fetch the page, send back its hidden fields, and post the button's name
 * together with the files. LocalSite serves catalogue pages and pictures for the imports that
 * download them. Every name and code carries _tag or random digits, so rows from other tests and
 * earlier runs are not matched. Stock changes are read as summed OrderLine quantities.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblelor;
using Pos.Shared;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The admin imports of other systems' exports (admin/import/), each on an export file the test writes in that system's columns.</summary>
    public class SystemImportTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own six-character tag.
        /// The tag is appended to names and codes so the test can find its own rows in the shared
        /// database.
        /// </summary>
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        private readonly Random _random = new Random();

        /// <summary>
        /// A small PNG that the tests write to disk or serve through LocalSite. Comparing stored
        /// image bytes against it shows the picture was copied byte for byte.
        /// </summary>
        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        /// <summary>Opens the page and clicks the button, sending the file in the upload control given (none when null).</summary>
        private static string Post(HttpClient client, string path, string buttonId, string fileId = null, byte[] file = null, Dictionary<string, string> fields = null)
        {
            // The GET returns the form's current hidden state, which the postback must echo back.
            var html = client.GetStringAsync(path).Result;
            // Naming an upload control without giving bytes sends an empty file. Naming no control
            // uploads nothing at all, which is how the tests reach each page's missing-file
            // message.
            return ImportTests.Submit(client, path, html, fields ?? new Dictionary<string, string>(), buttonId, fileId, file ?? (fileId == null ? null : new byte[0]));
        }

        /// <summary>Opens the page and clicks the button, sending several files: the page's hidden fields, the files by control ID.</summary>
        private static string PostFiles(HttpClient client, string path, string buttonId, Dictionary<string, byte[]> files, params string[] checkedIds)
        {
            // Unlike Post, this builds the multipart body itself, so several upload controls and
            // check boxes can go in a single postback.
            var html = client.GetStringAsync(path).Result;
            var content = new MultipartFormDataContent();
            // The pattern needs type, name and value in that order inside one tag. Hidden inputs
            // written with their attributes in another order are not sent back.
            foreach (System.Text.RegularExpressions.Match input in System.Text.RegularExpressions.Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]*)\"[^>]*value=\"([^\"]*)\""))
            {
                // The page HTML-encodes the values inside the attribute, so they are decoded to
                // post back the raw text.
                content.Add(new StringContent(System.Web.HttpUtility.HtmlDecode(input.Groups[2].Value)), input.Groups[1].Value);
            }
            // Maps a control ID to the full name the page gives it, the one that ends in "$" plus
            // that ID. An ID that is not on the page maps to an empty name.
            string NameOf(string id) => System.Text.RegularExpressions.Regex.Match(html, "name=\"([^\"]*\\$" + id + ")\"").Groups[1].Value;
            // A button counts as clicked when its name is posted; its value does not matter.
            content.Add(new StringContent("ok"), NameOf(buttonId));
            foreach (var id in checkedIds)
            {
                // Checked boxes post "on". Check boxes that are not listed stay unchecked.
                content.Add(new StringContent("on"), NameOf(id));
            }
            foreach (var file in files)
            {
                // Each file is named after its control ID plus .txt; the pages in these tests use
                // only the bytes.
                content.Add(new ByteArrayContent(file.Value), NameOf(file.Key), file.Key + ".txt");
            }
            var response = client.PostAsync(path, content).Result;
            // Without this check, a server error would only show up later as a missing message.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return Site.Text(response);
        }

        /// <summary>
        /// Finds the product by its code column rather than by the JSON. When no row has the code,
        /// the result is null, which the Sage test relies on.
        /// </summary>
        private static JObject Product(string code) => ImportTests.Data(Site.Scalar("select data from products where code = @c", new SqlParameter("@c", code)));

        private static int ProductId(string code) => (int)Site.Scalar("select id from products where code = @c", new SqlParameter("@c", code));

        private static List<JObject> Customers(string lastName) => ImportTests.Rows("customer").Where(c => (string)c["LastName"] == lastName).ToList();

        /// <summary>
        /// Site.Insert stores only the serialized JSON. The code column, which Product searches, is
        /// then copied from the object's Code in a separate update.
        /// </summary>
        private static int InsertProduct(object product)
        {
            var id = Site.Insert("products", JsonConvert.SerializeObject(product));
            Site.Scalar("update products set code = @c where id = @id", new SqlParameter("@c", (string)JObject.FromObject(product)["Code"]), new SqlParameter("@id", id));
            return id;
        }

        /// <summary>
        /// Gives a ten-digit number: 418 followed by seven random digits from 2000000 to 9999998.
        /// Some tests reuse those last seven digits without the area code.
        /// </summary>
        private string Phone() => "418" + _random.Next(2000000, 9999999);

        /// <summary>
        /// Windows-1252 bytes, the encoding some import pages read their files in; accented letters
        /// such as é take one byte each.
        /// </summary>
        private static byte[] Latin1(string text) => Encoding.GetEncoding(1252).GetBytes(text);

        /// <summary>A file in the server's default encoding (Encoding.Default, UTF-8 under Mono), as the pages read some reports.</summary>
        private static byte[] Default(string text) => Encoding.UTF8.GetBytes(text);

        // ---------- Avantage ----------

        [Fact]
        public void AvantageCustomersAreImportedFromTheReport()
        {
            // Every import test signs in with these two permissions, adding products and editing
            // customers.
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            // number is a six-digit word inside the name that ends up as the last name, which lets
            // Customers find this test's row.
            string phone = Phone(), cell = Phone(), other = Phone(), number = _random.Next(100000, 999999).ToString();
            // A second number goes to the notes; the cell given again is not repeated there.
            var report = "Avantage,,,\r\nListe générale des clients,,,\r\n"
                + $"{phone},PIERRE LAVOIE {number} #12,12 rue Principale,(418) {cell.Substring(3)}\r\n"
                + $",,Québec,(418) {other.Substring(3)}\r\n,,,(418) {cell.Substring(3)}\r\n";
            // Default encoding, so the accented city reads back exactly as written.
            var html = Post(client, "/admin/import/ImportAvantage.aspx", "cmdImportCustomer", "FileUploadCustomer", Default(report));
            // Nouveau counts the customers created and existant those matched to a known phone
            // number.
            Assert.Contains("Nouveau: 1, existant: 0", html);
            // The name comes in capitals, with a note after "#".
            var customer = Customers(number).Single();
            // The line gives the name in capitals followed by the number. The number becomes the
            // last name, and the rest becomes the first name with only its first letter
            // capitalized.
            Assert.Equal("Pierre lavoie", (string)customer["FirstName"]);
            Assert.Equal(Util.PhoneNumberFormatting(phone), (string)customer["Phone"]);
            // The cell is written with its area code in parentheses, yet it matches the formatting
            // of its seven digits alone.
            Assert.Equal(Util.PhoneNumberFormatting(cell.Substring(3)), (string)customer["Cell"]);
            Assert.Equal("12 rue Principale", (string)customer["Address1"]);
            Assert.Equal("Québec", (string)customer["City"]);
            // Only the other number reaches Notes. Trim allows for separators around it.
            Assert.Equal(Util.PhoneNumberFormatting(other.Substring(3)), ((string)customer["Notes"]).Trim());
        }

        [Fact]
        public void AvantageSkipsImplausibleAndKnownPhonesAndNeedsAFile()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            // known is stored with its area code and formatting, while the report gives only its
            // last seven digits.
            var known = Phone();
            Site.Insert("customer", JsonConvert.SerializeObject(new { FirstName = "Connu", LastName = "K" + _tag, Phone = Util.PhoneNumberFormatting(known) }));
            // The report gives the known number without its area code: its last seven digits match.
            // The rows that follow a known customer are its own, not the customer's before.
            var report = "Liste générale des clients,,,\r\n"
                + $"1999999,Trop Court A{_tag},1 rue,\r\n"
                + $"{Phone()},Nouveau C{_tag},3 rue,\r\n,,Laval,\r\n"
                + $"{known.Substring(3)},Déjà Connu B{_tag},2 rue,\r\n,,Lévis,\r\n";
            // The report has no title line before the list, unlike the first test.
            var html = Post(client, "/admin/import/ImportAvantage.aspx", "cmdImportCustomer", "FileUploadCustomer", Default(report));
            // 1999999 is refused and named in the page's rejected list, so it creates no customer.
            Assert.Contains("rejected: 1999999", html);
            Assert.Contains("Nouveau: 1, existant: 1", html);
            // The ",,Laval" line that follows the new customer fills in that customer's city.
            Assert.Equal("Laval", (string)Customers("C" + _tag).Single()["City"]);
            Assert.Empty(Customers("A" + _tag));
            // The known customer is matched rather than created, so no customer gets the B last
            // name. Its ",,Lévis" line is applied to it and not to the C customer above.
            Assert.Empty(Customers("B" + _tag));
            // No upload control is named here, so no file is sent and the page answers with its
            // no-file message.
            Assert.Contains("Pas de fichier...", Post(client, "/admin/import/ImportAvantage.aspx", "cmdImportCustomer"));
        }

        [Fact]
        public void AvantageProductsAreCreatedUnderTheirSupplierAndStockOfKnownOnesIsAdded()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            // Seeded with code AVK plus the tag, so the report's second product is known and only
            // its stock changes.
            var known = InsertProduct(new { Code = "AVK" + _tag, TitleFr = "Connu " + _tag, Price = 3m });
            // The supplier heading opens with a number before the supplier's name, and the
            // category title keeps only the name. Each product line is followed by its own "Stock
            // actuel" line.
            var report = "Analyse des stocks par fournisseur,,,,\r\n"
                + $"FOURNISSEUR: 12 Acme {_tag},,,,\r\n"
                + $"AVN{_tag},PELLE RONDE,Jardin {_tag},10.50,19.99\r\n"
                + ",Stock actuel: 7,,,\r\n"
                + $"AVK{_tag},Connu,Jardin {_tag},1,3\r\n"
                + ",Stock actuel: 4,,,\r\n";
            var html = Post(client, "/admin/import/ImportAvantage.aspx", "cmdImportProducts", "FileUploadProducts", Default(report));
            Assert.Contains("Nouveau produit: 1. Existant: 1", html);
            var product = Product("AVN" + _tag);
            // The title in capitals is turned into sentence case.
            Assert.Equal("Pelle ronde", (string)product["TitleFr"]);
            Assert.Equal(19.99m, (decimal)product["Price"]);
            // Of the last two columns, 10.50 becomes the cost and 19.99 the price.
            Assert.Equal(10.50m, (decimal)product["CostMaterial"]);
            // The new product's stock of 7 is written directly into its first Inventories entry.
            Assert.Equal(7m, (decimal)product["Inventories"].First.First["Qty"]);
            var supplier = ImportTests.Rows("category").Single(c => (string)c["TitleFr"] == "Acme " + _tag);
            Assert.Equal((int)supplier["Id"], (int)product["IdCategorySuppliers"][0]);
            // The third column becomes the default category.
            Assert.Equal("Jardin " + _tag, (string)ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)product["IdCategoryDefault"])["TitleFr"]);
            // The known product's stock of 4 is not set on the product but recorded as order lines
            // that sum to -4. In these imports, stock added always appears as a negative OrderLine
            // quantity.
            Assert.Equal(-4m, Convert.ToDecimal(Site.Scalar("select sum(Qty) from OrderLine where idProduct = @p", new SqlParameter("@p", known))));
        }

        // ---------- Multi-line customers ----------

        [Fact]
        public void MultiLineCustomersAreImportedAndMatchedByEmailThenName()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            var email = $"multi-{_tag}@example.com";
            // This customer exists beforehand with only a first and last name, so the file's row
            // for the same name must be matched by name and keep this id.
            var byName = Site.Insert("customer", JsonConvert.SerializeObject(new { FirstName = "Paul", LastName = "N" + _tag }));
            // A header row starting with Nom comes before the data. The shipping-address line
            // under the first customer and the empty line are not customers.
            var file = "Rapport,,,,,,,,,,\r\n"
                + "Clients,,,,,,,,,,\r\n"
                + "Nom,Rue 1,Rue 2,Ville,Province,Code postal,Téléphone,,Courriel,,Source\r\n"
                + $"Marie E{_tag},1 rue Une,app 2,Lévis,QC,G6V 1A1,418-555-0101,,{email},,Salon\r\n"
                + "Adresse d'expédition,9 rue Autre,,,,,,,,,\r\n"
                + ",,,,,,,,,,\r\n"
                + $"Paul N{_tag},5 rue Deux,,Québec,QC,G1A 1A1,,,,,Web\r\n";
            // Latin1 bytes, since this page reads the file in Windows-1252; the é in the city must
            // survive.
            Post(client, "/admin/import/ImportClientMultiLigne.aspx", "cmdImport", "FileUpload1", Latin1(file));
            var marie = Customers("E" + _tag).Single();
            Assert.Equal(email, (string)marie["Email"]);
            Assert.Equal("1 rue Une", (string)marie["Address1"]);
            Assert.Equal("Lévis", (string)marie["City"]);
            Assert.Equal("418-555-0101", (string)marie["Phone"]);
            Assert.Equal("Salon", (string)marie["Source"]);
            var paul = Customers("N" + _tag).Single();
            // The same id shows the row was matched by name and updated rather than inserted.
            Assert.Equal(byName, (int)paul["Id"]);
            Assert.Equal("5 rue Deux", (string)paul["Address1"]);
            Assert.Equal("Web", (string)paul["Source"]);

            // Again with the same e-mail under another name: the customer found by e-mail is updated.
            Post(client, "/admin/import/ImportClientMultiLigne.aspx", "cmdImport", "FileUpload1", Latin1($"x,,,,,,,,,,\r\nNom,,,,,,,,,,\r\nMarie F{_tag},3 rue Trois,,Lévis,QC,G6V 1A1,,,{email},,Salon\r\n"));
            // No customer keeps the E last name: the row found by e-mail now carries the F name.
            Assert.Empty(Customers("E" + _tag));
            Assert.Equal((int)marie["Id"], (int)Customers("F" + _tag).Single()["Id"]);
            // With no file posted, the page answers with its no-file message.
            Assert.Contains("Pas de fichier...", Post(client, "/admin/import/ImportClientMultiLigne.aspx", "cmdImport"));
        }

        // ---------- Drupal site ----------

        /// <summary>A few pages served on 127.0.0.1 (a Drupal catalogue, pictures) by their path and query.</summary>
        private sealed class LocalSite : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            /// <summary>
            /// Pages are keyed by path plus query, as Request.Url.PathAndQuery gives them, so a
            /// catalogue page with ?page=1 is a separate entry.
            /// </summary>
            private readonly Dictionary<string, byte[]> _pages = new Dictionary<string, byte[]>();
            /// <summary>
            /// The base URL without a trailing slash; tests put it in front of the paths they add.
            /// </summary>
            public readonly string Root;

            public LocalSite()
            {
                // A random port from 20000 to 39999, so instances started by different tests
                // rarely share a port.
                var port = 20000 + new Random().Next(20000);
                Root = $"http://127.0.0.1:{port}";
                _listener.Prefixes.Add(Root + "/");
                _listener.Start();
                // Requests are served on their own thread because the test thread is blocked on
                // the postback that triggers them. A background thread does not keep the test
                // process alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public void Add(string path, string html) => _pages[path] = Encoding.UTF8.GetBytes(html);

            public void Add(string path, byte[] data) => _pages[path] = data;

            private void Serve()
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        // GetContext blocks until a request arrives. Once Dispose closes the
                        // listener, the call throws and the catch ends the thread.
                        var context = _listener.GetContext();
                        var found = _pages.TryGetValue(context.Request.Url.PathAndQuery, out var data);
                        context.Response.StatusCode = found ? 200 : 404;
                        // For an unknown path data is null, so the fallbacks write an empty body
                        // under the 404.
                        context.Response.OutputStream.Write(data ?? new byte[0], 0, data?.Length ?? 0);
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }

            public void Dispose() => _listener.Close();
        }

        /// <summary>
        /// Builds the HTML the import scrapes: a description block with the description, the
        /// product code and a third paragraph, and a photo block whose img src is the picture to
        /// download.
        /// </summary>
        private static string DrupalProductPage(string description, string code, string picture) =>
            "<html><body><div class=\"views-field-field_description_produit\"><p>" + description + "</p><p>" + code + "</p><p>Fiche</p></div>"
            + "<div class=\"views-field-field_photos_produit\"><div><ul><li><a href=\"#\"><img typeof=\"foaf:Image\" src=\"" + picture + "\"></a></li></ul></div></div></body></html>";

        [Fact]
        public void LocalSiteSetsDescriptionsAndPicturesOfKnownProducts()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            var known = InsertProduct(new { Code = "DR" + _tag, TitleFr = "Drupal " + _tag, Price = 5m });
            // This product already has picture 1, so the import must leave its picture alone.
            var withPicture = InsertProduct(new { Code = "DP" + _tag, TitleFr = "Avec photo " + _tag, Price = 5m, PictureId = 1, Pictures = new[] { 1 } });
            using (var site = new LocalSite())
            {
                // The first catalogue page links to the second through its pager item. Each
                // views-field-nothing link is a product page, so three product pages are visited
                // in all.
                site.Add("/catalogue", "<html><body><ul><li class=\"pager-item\"><a href=\"/catalogue?page=1\">2</a></li></ul>"
                    + "<div class=\"views-field views-field-nothing\"><span><a href=\"/produit/1\">Un</a></span></div></body></html>");
                site.Add("/catalogue?page=1", "<html><body><div class=\"views-field views-field-nothing\"><span><a href=\"/produit/2\">Deux</a></span></div>"
                    + "<div class=\"views-field views-field-nothing\"><span><a href=\"/produit/3\">Trois</a></span></div></body></html>");
                site.Add("/produit/1", DrupalProductPage("Une belle description", "DR" + _tag, site.Root + "/photo.png"));
                site.Add("/produit/2", DrupalProductPage("Inconnu", "ZZ" + _tag, site.Root + "/photo.png"));
                // The picture path given here is not served and would answer 404 if the import
                // tried to fetch it.
                site.Add("/produit/3", DrupalProductPage("Déjà illustré", "DP" + _tag, site.Root + "/absente.png"));
                site.Add("/photo.png", Png);
                // The start URL goes in txtUrlStart, and the button walks the catalogue from
                // there.
                var html = Post(client, "/admin/import/ImportDupralSite.aspx", "cmdFindPages", fields: new Dictionary<string, string> { ["txtUrlStart"] = site.Root + "/catalogue" });
                // A code that matches no product is listed with the path of the page it came from.
                Assert.Contains("ZZ" + _tag + " /produit/2", html);
            }
            var product = Product("DR" + _tag);
            Assert.Equal("Une belle description", (string)product["DescriptionFr"]);
            // The picture was downloaded and stored as a new image row whose bytes equal Png.
            Assert.Equal(Png, (byte[])Site.Scalar("select data from images where id = @id", new SqlParameter("@id", (int)product["PictureId"])));
            // A product that has a picture gets only its description: its missing picture is not fetched.
            var illustrated = Product("DP" + _tag);
            Assert.Equal("Déjà illustré", (string)illustrated["DescriptionFr"]);
            Assert.Equal(1, (int)illustrated["PictureId"]);
        }

        // ---------- Facebook ----------

        [Fact]
        public void FacebookPhotosBecomeProductsOnce()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            // The import reads its export from App_Data/photos_and_videos under the site's source
            // folder. The uri fields start at App_Data, so the photos_and_videos path in the JSON
            // points at the picture written here.
            var folder = Path.Combine(Site.Root, "src", "App_Data", "photos_and_videos");
            var album = Path.Combine(folder, "album");
            Directory.CreateDirectory(album);
            // A ten-digit timestamp unique to this run. The product made from the photo keeps it
            // as IdReference, which is how both this test and the second import find it.
            var stamp = 1000000000 + _random.Next(100000000);
            var json = Path.Combine(album, _tag + ".json");
            var picture = Path.Combine(folder, _tag + ".png");
            File.WriteAllBytes(picture, Png);
            // Facebook writes its export's accents as escaped UTF-8 bytes, as this one, and escapes its quotes.
            File.WriteAllText(json, "{\"name\":\"Album " + _tag + "\",\"photos\":["
                + "{\"uri\":\"photos_and_videos/" + _tag + ".png\",\"title\":\"Bol \\\"luxe\\\" en c\\u00c3\\u00a9ramique " + _tag + "\",\"creation_timestamp\":" + stamp + "},"
                + "{\"uri\":\"photos_and_videos/" + _tag + ".png\",\"title\":\"\",\"creation_timestamp\":" + (stamp + 1) + "}]}");
            try
            {
                Post(client, "/admin/import/ImportFacebook.aspx", "cmdImport");
                var products = ImportTests.Rows("products").Where(p => (int?)p["IdReference"] == stamp).ToList();
                // The escaped byte pair must come out as é, and the escaped quotes as plain
                // quotes.
                Assert.Equal("Bol \"luxe\" en céramique " + _tag, (string)products.Single()["TitleFr"]);
                Assert.Equal(Png, (byte[])Site.Scalar("select data from images where id = @id", new SqlParameter("@id", (int)products.Single()["PictureId"])));
                // The album's name becomes the product's default category.
                Assert.Equal("Album " + _tag, (string)ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)products.Single()["IdCategoryDefault"])["TitleFr"]);
                Assert.Empty(ImportTests.Rows("products").Where(p => (int?)p["IdReference"] == stamp + 1));

                // A photo already imported (its timestamp is a product's reference) is not imported again.
                Post(client, "/admin/import/ImportFacebook.aspx", "cmdImport");
                Assert.Single(ImportTests.Rows("products").Where(p => (int?)p["IdReference"] == stamp));
            }
            finally
            {
                // Removed even when an assert fails, so the export doesn't stay in the shared
                // folder for later runs.
                File.Delete(json);
                File.Delete(picture);
            }
        }

        // ---------- LPos ----------

        private static string Column(string text, int width) => text.PadLeft(width).Substring(0, width);

        [Fact]
        public void LPosProductsPacksAndStockAreImportedFromItsThreeFiles()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            // Eight random digits shared by the four barcodes, which differ only by a two-digit
            // prefix and suffix: 71 plus the digits plus 01 for the single, for example.
            var digits = _random.Next(10000000, 99999999).ToString();
            string single = "71" + digits + "01", pack = "72" + digits + "02", known = "73" + digits + "03", child = "74" + digits + "04";
            // The deposit product is found afterwards by this reference.
            var idConsigne = _random.Next(100000, 999999);
            // Known by its barcode and given tax code S, which the import must change to Z and
            // nothing else.
            var idKnown = InsertProduct(new { Code = "LK" + _tag, TitleFr = "Connu " + _tag, BarCode = known, TaxCode = 'S', Price = 2m });
            // A tab-separated file with a header line. Each line holds the barcode, name, a
            // category number and name, a brand number and name, the volume and its unit, the
            // deposit id and label, the units per case, cost, price, and two True/False flags.
            // Both flags False give tax code Z, and True then False give F. The pack's barcode and
            // the short one are written with two leading zeros.
            var script = "barcode\tname\n"
                + $"{single}\tBière {_tag}\t10\tBières {_tag}\t20\tBrasseur {_tag}\t341\tml\t{idConsigne}\tCons. 0.10\t1\t1.50\t2.99\tFalse\tFalse\n"
                + $"00{pack}\tCaisse {_tag}\t10\tBières {_tag}\t20\tBrasseur {_tag}\t0\t\t0\t\t12\t24.00\t39.99\tTrue\tFalse\n"
                + $"{known}\tAutre nom\t10\tBières {_tag}\t20\tBrasseur {_tag}\t0\t\t0\t\t1\t1\t1\tFalse\tFalse\n"
                + $"00{digits[0]}0\tCourt {_tag}\t10\tBières {_tag}\t20\tBrasseur {_tag}\t0\t\t0\t\t1\t1\t1\tFalse\tFalse\n";
            // A child's line cut after a shorter barcode; a parent line that ends the file.
            var parentChild = "LPos\r\nListe de PLU avec Parent-Enfant\r\n"
                + new string(' ', 9) + "00" + pack + "  Caisse " + _tag + "\r\n\r\n"
                + new string(' ', 62) + Column("12", 6) + new string(' ', 4) + "00" + child + "\r\n"
                + new string(' ', 9) + "00" + known + "  Connu\r\n" + new string(' ', 62) + Column("6", 6) + new string(' ', 4) + "00" + digits + "\r\n"
                + new string(' ', 9) + "00" + pack + "  Caisse\r\n";
            // Fixed-width lines padded to 120 characters: eight spaces, the barcode with two
            // leading zeros, the name over 30 columns, then the quantity right-aligned in six. The
            // second line's code contains letters, matches no product, and is reported with its
            // name.
            var stock = "LPos\r\nInventaire en main\r\n"
                + (new string(' ', 8) + "00" + single + new string(' ', 5) + ("Bière " + _tag).PadRight(30) + new string(' ', 23) + Column("24", 6)).PadRight(120) + "\r\n"
                + (new string(' ', 8) + "ZZ" + digits + "9999" + new string(' ', 5) + "Inconnu".PadRight(30) + new string(' ', 23) + Column("3", 6)).PadRight(120) + "\r\n";
            // The three files go in one postback. The parent-child file is sent in Windows-1252.
            // ASCII encoding writes the é in the stock file's name as ?, while the lines are
            // matched by barcode.
            var html = PostFiles(client, "/admin/import/ImportLPos.aspx", "cmdImport", new Dictionary<string, byte[]>
            {
                ["FileUploadDBScript"] = Encoding.UTF8.GetBytes(script),
                ["fileUploadFichierParentEnfant"] = Latin1(parentChild),
                ["FileUploadQty"] = Encoding.ASCII.GetBytes(stock),
            });
            // The only stock line that matched holds 24 units, shown here as -24 with the same
            // sign as the OrderLine sum below.
            Assert.Contains("Importation de l'inventaire avec -24 produits", html);
            Assert.Contains("ZZ" + digits + "9999 Inconnu", html);

            var beer = ImportTests.Rows("products").Single(p => (string)p["BarCode"] == single);
            Assert.Equal("Bière " + _tag, (string)beer["TitleFr"]);
            // Both flags False: tax code Z.
            Assert.Equal("Z", (string)beer["TaxCode"]);
            // The volume column gives 341, with ml as its unit.
            Assert.Equal(341m, (decimal)beer["Volume"]);
            Assert.Equal(2.99m, (decimal)beer["Price"]);
            Assert.Equal("Bières " + _tag, (string)ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)beer["IdCategoryDefault"])["TitleFr"]);
            Assert.Equal("Brasseur " + _tag, (string)ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)beer["IdCategoryBrand"])["TitleFr"]);
            // The deposit columns create a deposit product whose title spells out "Cons." as
            // Consigne; the beer holds it as one sub-item.
            var deposit = ImportTests.Rows("products").Single(p => (int?)p["IdReference"] == idConsigne);
            Assert.Equal("Consigne 0.10", (string)deposit["TitleFr"]);
            Assert.Equal(1m, (decimal)beer["SubItems"][((int)deposit["Id"]).ToString()]);
            Assert.Equal(-24m, Convert.ToDecimal(Site.Scalar("select sum(Qty) from OrderLine where idProduct = @p", new SqlParameter("@p", (int)beer["Id"]))));

            // The case: barcode without its leading zeros, cost for one unit of the case, federal tax only; its child made from it.
            var caseOf12 = ImportTests.Rows("products").Single(p => (string)p["BarCode"] == pack);
            Assert.Equal("F", (string)caseOf12["TaxCode"]);
            // A cost of 24.00 spread over 12 units per case gives 2.
            Assert.Equal(2m, (decimal)caseOf12["CostMaterial"]);
            // The 12 units per case also become the reorder group.
            Assert.Equal(12, (int)caseOf12["ReOrderGroupQty"]);
            var childProduct = ImportTests.Rows("products").Single(p => (string)p["BarCode"] == child);
            Assert.Equal(12m, (decimal)childProduct["Volume"]);
            // The parent-child file links the case to its child product, which it restocks 12 at a
            // time; the same 12 is the child's volume.
            Assert.Equal((int)childProduct["Id"], (int)caseOf12["ReInventoryIdProduct"]);
            Assert.Equal(12m, (decimal)caseOf12["ReInventoryQty"]);
            // The child line under the known product has only the eight digits after its zeros. It
            // still creates a product with that barcode and volume 6.
            Assert.Equal(6m, (decimal)ImportTests.Rows("products").Single(p => (string)p["BarCode"] == digits)["Volume"]);
            // "00" plus a digit plus "0" loses its leading zeros and keeps two digits.
            Assert.Equal(digits[0] + "0", (string)ImportTests.Rows("products").Single(p => (string)p["TitleFr"] == "Court " + _tag)["BarCode"]);

            // A product already there only gets its tax code.
            var knownProduct = ImportTests.Data(Site.Scalar("select data from products where id = @id", new SqlParameter("@id", idKnown)));
            // The file's other name for this product is not applied.
            Assert.Equal("Connu " + _tag, (string)knownProduct["TitleFr"]);
            Assert.Equal("Z", (string)knownProduct["TaxCode"]);

            // With no file at all, the page reports its missing files.
            Assert.Contains("Fichiers manquant", Post(client, "/admin/import/ImportLPos.aspx", "cmdImport"));
        }

        // ---------- SMS ----------

        /// <summary>A row of an SMS report: the values at their columns, the others empty (22 columns).</summary>
        private static string SmsRow(params (int Column, string Value)[] cells)
        {
            // Cells left unset stay null and are written empty, so every row has exactly 21
            // commas.
            var row = new string[22];
            foreach (var cell in cells)
            {
                row[cell.Column] = cell.Value;
            }
            return string.Join(",", row.Select(v => v ?? "")) + "\r\n";
        }

        [Fact]
        public void SmsProductsInventoryAndSuppliersAreImportedFromItsReports()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            // Twelve digits starting with 6, which the import takes as a barcode rather than a
            // product code.
            var barcode = "6" + _random.Next(10000000, 99999999) + "123";
            // Stored as SE-tag while the report writes SE, a space, then the tag. The product
            // being counted as existing shows that the space stands for the dash.
            InsertProduct(new { Code = "SE-" + _tag, TitleFr = "Existant " + _tag, Price = 1m });
            // Column 0 holds the code or a section label, 1 the name, 9 the price, 20 the units
            // and 21 the cost, with the date in 16. On the bulk row, X in column 8 marks it, 10
            // and 19 give the base price and base cost, and 20 the quantity. "Sousdépt:" and
            // "Sous-dépt.:" both open a category named in column 2.
            var products = SmsRow((0, "SMS")) + SmsRow((0, "Liste de prix avec coût par sous-département"))
                + SmsRow((0, "Sousdépt:"), (2, "Vrac " + _tag))
                + SmsRow((0, "SU " + _tag), (1, "RIZ BASMATI"), (9, "4.99"), (10, "0"), (16, "2024-03-01"), (21, "2.50"), (20, "1"))
                + SmsRow((0, "SP " + _tag), (1, "FARINE 10 KG"), (8, "X"), (9, "19.99"), (10, "2.49"), (19, "1.10"), (20, "10"), (21, "11.00"))
                + SmsRow((0, "Sous-dépt.:"), (2, "Sec " + _tag))
                + SmsRow((0, barcode), (1, "SEL"), (9, "1.50"), (20, "1"))
                + SmsRow((0, "SE " + _tag), (1, "EXISTANT"), (9, "9"), (20, "1"));
            var html = Post(client, "/admin/import/ImportSMS.aspx", "cmdImportProducts", "FileUploadProduct", Default(products));
            // Three new products from SU, SP and the barcode row; the SE row counts as existing.
            Assert.Contains("Nouveau produit: 3. Existant: 1", html);
            // The report's code with a space is looked up with a dash.
            var unit = Product("SU-" + _tag);
            Assert.Equal("Riz basmati", (string)unit["TitleFr"]);
            Assert.Equal(4.99m, (decimal)unit["Price"]);
            Assert.Equal(2.50m, (decimal)unit["CostMaterial"]);
            // Column 16 becomes the creation date.
            Assert.Equal(new DateTime(2024, 3, 1), (DateTime)unit["DateCreated"]);
            Assert.Equal("Vrac " + _tag, (string)ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)unit["IdCategoryDefault"])["TitleFr"]);
            // A code that reads as a barcode is the product's barcode; the other label of a sub-department sets the category too.
            var salt = ImportTests.Rows("products").Single(p => (string)p["BarCode"] == barcode);
            Assert.Equal("Sel", (string)salt["TitleFr"]);
            Assert.Equal("Sec " + _tag, (string)ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)salt["IdCategoryDefault"])["TitleFr"]);
            // A bag of 10 kg: a product of the kilogram (its base price, its base cost) that the bag restocks by 10.
            var bags = ImportTests.Rows("products").Where(p => (string)p["Code"] == "SP-" + _tag).ToList();
            // The bulk row makes two products with the same code. They are told apart by Volume
            // 10, which belongs to the one carrying the base price.
            var kg = bags.Single(p => (decimal)p["Volume"] == 10m);
            var bag = bags.Single(p => (int)p["Id"] != (int)kg["Id"]);
            Assert.Equal(2.49m, (decimal)kg["Price"]);
            Assert.Equal(1.10m, (decimal)kg["CostMaterial"]);
            Assert.Equal(19.99m, (decimal)bag["Price"]);
            Assert.Equal((int)kg["Id"], (int)bag["ReInventoryIdProduct"]);
            Assert.Equal(10m, (decimal)bag["ReInventoryQty"]);
            Assert.True((bool)bag["SaleByWeight"]);

            // A code with a space as the products' dash; 2.3 kg of a product sold by weight: 2300 g.
            var inventory = SmsRow((0, "Valeur d'inventaire")) + SmsRow((0, "SU " + _tag), (6, "2"), (7, "3")) + SmsRow((0, "ZZ-" + _tag), (6, "1"), (7, "1")) + SmsRow((0, "SP-" + _tag), (6, "1"), (7, "2.3"));
            // Columns 6 and 7 multiply. SU gets 2 × 3 = 6 units. The product sold by weight gets 1
            // × 2.3 kg, stored as 2300 g, and ZZ matches no product.
            html = Post(client, "/admin/import/ImportSMS.aspx", "cmdImportInventory", "FileUploadInventory", Default(inventory));
            Assert.Contains("Inventaire importé: 2. pas de changement: 0, Produits non trouvé: 1", html);
            Assert.Equal(6m, (decimal)Product("SU-" + _tag)["Inventories"].First.First["Qty"]);
            // Either product with the SP code may hold the 2300, so the stock of both is summed; a
            // product with no Inventories counts as 0.
            Assert.Equal(2300m, ImportTests.Rows("products").Where(p => (string)p["Code"] == "SP-" + _tag).Sum(p => p["Inventories"]?.Children<JProperty>().Sum(i => (decimal)i.Value["Qty"]) ?? 0));

            // A product listed under two suppliers has both.
            var suppliers = SmsRow((1, "Liste de prix par fournisseur")) + SmsRow((0, "Fourn.:"), (2, "Meunerie " + _tag)) + SmsRow((0, "SU " + _tag))
                + SmsRow((0, "Fourn.:"), (2, "Grossiste " + _tag)) + SmsRow((0, "SU " + _tag));
            // Each "Fourn.:" heading names a supplier in column 2 that applies to the code rows
            // below it, so the SU product is listed under both suppliers.
            Post(client, "/admin/import/ImportSMS.aspx", "cmdImportSupplier", "FileUploadSupplier", Default(suppliers));
            var supplier = ImportTests.Rows("category").Single(c => (string)c["TitleFr"] == "Meunerie " + _tag);
            var wholesaler = ImportTests.Rows("category").Single(c => (string)c["TitleFr"] == "Grossiste " + _tag);
            // Order does not matter; both supplier categories must be present.
            Assert.Equal(new[] { (int)supplier["Id"], (int)wholesaler["Id"] }.OrderBy(i => i), Product("SU-" + _tag)["IdCategorySuppliers"].Values<int>().OrderBy(i => i));

            // A report without its expected title line is refused.
            Assert.Contains("Le fichier doit contenir la ligne", Post(client, "/admin/import/ImportSMS.aspx", "cmdImportProducts", "FileUploadProduct", Default(SmsRow((0, "Autre rapport")))));
        }
        // ---------- Sage ----------

        [Fact]
        public void SageCustomersAreImportedUnlessTheirNameIsKnown()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            // These two customers exist beforehand. The export's rows with their names must not be
            // imported again, even the one that also names a company.
            Site.Insert("customer", JsonConvert.SerializeObject(new { FirstName = "Jean", LastName = "K" + _tag }));
            Site.Insert("customer", JsonConvert.SerializeObject(new { FirstName = "Luc", LastName = "C" + _tag, Company = "Garage " + _tag }));
            string cell = Phone(), phone = Phone(), third = Phone();
            // After the "Customers" line and the header, the first column is the company and the
            // second the contact, split into first and last name. A row with an empty company is
            // still a customer.
            var export = "Customers\r\n"
                + "Customer,Contact 1,Add. 1 rue,Add. 1 rue 2,Add. 1 ville,Add. 1 province,Add. 1 pays,Code postal,Tél. 1,Tél. 2,Tél. 3,Courriel,Site web,# Compte clients\r\n"
                + $"Boulangerie {_tag},Anne S{_tag},4 rue du Pain,,Québec,QC,Canada,G1A 1A1,{cell},{phone},{third},anne-{_tag}@example.com,https://pain.example.com,12\r\n"
                + $",Jean K{_tag},1 rue,,Québec,QC,Canada,G1A 1A1,,,,,,13\r\n"
                + $"Garage {_tag},Luc C{_tag},2 rue,,Québec,QC,Canada,G1A 1A1,,,,,,14\r\n";
            var html = Post(client, "/admin/import/ImportSage.aspx", "cmdImportClient", "FileUploadClient", Default(export));
            // Only one of the three rows is new.
            Assert.Contains("Importation de 1 clients", html);
            var anne = Customers("S" + _tag).Single();
            Assert.Equal("Boulangerie " + _tag, (string)anne["Company"]);
            Assert.Equal("4 rue du Pain", (string)anne["Address1"]);
            // Tél. 1 goes to Cell and Tél. 2 to Phone.
            Assert.Equal(Util.PhoneNumberFormatting(cell), (string)anne["Cell"]);
            Assert.Equal(Util.PhoneNumberFormatting(phone), (string)anne["Phone"]);
            // The third number, with no free slot left, goes to the notes.
            Assert.Equal(Util.PhoneNumberFormatting(third), (string)anne["Notes"]);
            // The Site web column becomes WebSite.
            Assert.Equal("https://pain.example.com", (string)anne["WebSite"]);
            Assert.Single(Customers("K" + _tag));
            Assert.Single(Customers("C" + _tag));

            // The file must contain the word Customers; a file with Clients instead is refused.
            Assert.Contains("il doit avoir le mots 'Customers'", Post(client, "/admin/import/ImportSage.aspx", "cmdImportClient", "FileUploadClient", Default("Clients\r\n")));
        }

        [Fact]
        public void SageInventoryCreatesTheNewCodesAndSkipsMalformedLines()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            InsertProduct(new { Code = "SK" + _tag, TitleFr = "Connu " + _tag, Price = 1m });
            // Columns hold the code, the English title, two categories and the price, with the
            // French title in column 10. SK already exists and keeps its title. SM's line has only
            // two columns and is skipped.
            var export = "Inventory\r\n"
                + "#,Description 2,Catégori 1,Catégori 2,Prix,,,,,,Description\r\n"
                + $"SN{_tag},Soup,,,0.7,Supplémentaires,,EA,N/A,=D2/1.14975,Soupe\r\n"
                + $"SK{_tag},Known,,,9,,,,,,Autre\r\n"
                + $"SM{_tag},Short line\r\n";
            var html = Post(client, "/admin/import/ImportSage.aspx", "cmdImportInventory", "FileUploadInventory", Default(export));
            // Only the SN line creates a product.
            Assert.Contains("Importation de 1 produits", html);
            var soup = Product("SN" + _tag);
            Assert.Equal("Soupe", (string)soup["TitleFr"]);
            Assert.Equal("Soup", (string)soup["TitleEn"]);
            Assert.Equal(0.7m, (decimal)soup["Price"]);
            Assert.Equal("Connu " + _tag, (string)Product("SK" + _tag)["TitleFr"]);
            // The short line created no product, so Product returns null.
            Assert.Null(Product("SM" + _tag));
        }
        // ---------- Shopify ----------

        [Fact]
        public void ShopifyProductsAreImportedWithTheirVariantsAndImages()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            var barcode = "7" + _random.Next(10000000, 99999999) + "555";
            // Twenty columns; each row below gives a value or an empty cell for every one of them.
            const string Header = "Handle,Title,Body (HTML),Vendor,Type,Tags,Published,Option1 Name,Option1 Value,Option2 Name,Option2 Value,Option3 Name,Option3 Value,"
                + "Variant SKU,Variant Inventory Qty,Variant Price,Variant Taxable,Variant Barcode,Image Src,Cost per item\r\n";
            using (var site = new LocalSite())
            {
                site.Add("/chandail.png", Png);
                // The second row of the same handle leaves title, vendor and option name empty and
                // gives only its size value, which makes it a second variant. The cache row is not
                // published, and the bas row has no barcode.
                var export = Header
                    + $"chandail-{_tag},Chandail {_tag},<p>Doux</p>,Marque {_tag},,Hiver {_tag},TRUE,Taille {_tag},Petit,,,,,S1,3,25.00,TRUE,{barcode},{site.Root}/chandail.png,10.00\r\n"
                    + $"chandail-{_tag},,,,,,,,Grand,,,,,S2,0,27.00,FALSE,,{site.Root}/chandail.png,11.00\r\n"
                    + $"cache-{_tag},Caché {_tag},,,,,FALSE,Title,Default Title,,,,,S3,1,5.00,TRUE,,,1\r\n"
                    + $"bas-{_tag},Bas {_tag},,,,,TRUE,Title,Default Title,,,,,S4,1,5.00,TRUE,,,1\r\n";
                // Both check boxes are on: products are created and their photos added.
                var html = Post(client, "/admin/import/ImportShopify.aspx", "cmdUpload", "fileUploadProduct", Encoding.UTF8.GetBytes(export),
                    new Dictionary<string, string> { ["chkCreateProduct"] = "on", ["chkAddPhotos"] = "on" });
                // Three saved: the two variants and bas, while the unpublished row is left out.
                Assert.Contains("3 produit(s) sauvegardé. 0 produit(s) non importé", html);

                // Imported again: each row finds its variant by handle and size (its picture goes to it alone), and nothing is created.
                html = Post(client, "/admin/import/ImportShopify.aspx", "cmdUpload", "fileUploadProduct", Encoding.UTF8.GetBytes(export),
                    new Dictionary<string, string> { ["chkCreateProduct"] = "on", ["chkUpdatePhotos"] = "on" });
                // On the second pass, with chkUpdatePhotos instead of chkAddPhotos, two rows are
                // saved and one is not imported. The asserts below show no product was duplicated.
                Assert.Contains("2 produit(s) sauvegardé. 1 produit(s) non importé", html);
            }
            // The variants share the handle as CodeRef. Ordered by id, the first row's product
            // comes first.
            var variants = ImportTests.Rows("products").Where(p => (string)p["CodeRef"] == "chandail-" + _tag).OrderBy(p => (int)p["Id"]).ToList();
            Assert.Equal(2, variants.Count);
            Assert.All(variants, v => Assert.Equal("Chandail " + _tag, (string)v["TitleFr"]));
            // Checked on the second variant, whose own row left the body empty.
            Assert.Equal("<p>Doux</p>", (string)variants[1]["DescriptionFr"]);
            Assert.Equal(25m, (decimal)variants[0]["Price"]);
            Assert.Equal(10m, (decimal)variants[0]["CostMaterial"]);
            Assert.Equal(barcode, (string)variants[0]["BarCode"]);
            // The stock of 3 is stored under store key "1".
            Assert.Equal(3m, (decimal)variants[0]["Inventories"]["1"]["Qty"]);
            Assert.Equal(27m, (decimal)variants[1]["Price"]);
            // Variant Taxable FALSE gives tax code Z.
            Assert.Equal("Z", (string)variants[1]["TaxCode"]);
            Assert.Equal(Png, (byte[])Site.Scalar("select data from images where id = @id", new SqlParameter("@id", (int)variants[0]["PictureId"])));
            Assert.Equal(new[] { 2, 3 }, variants.Select(v => v["Pictures"].Count())); // the second has the first's too, cloned from it
            Assert.Equal("Marque " + _tag, (string)ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)variants[0]["IdCategoryBrand"])["TitleFr"]);
            Assert.Equal("Hiver " + _tag, (string)ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)variants[0]["IdCategoryDefault"])["TitleFr"]);
            // The size of each variant: the option name of the first row carries over to the next.
            var size = ImportTests.Rows("attributs").Single(a => (string)a["NameFr"] == "Taille " + _tag);
            // Maps a variant's value ids for the size attribute back to their titles.
            // AttributeValues is keyed by the attribute id as a string.
            List<string> SizesOf(JObject variant) => variant["AttributeValues"][(string)size["Id"]].Select(id => (string)size["Values"].Single(v => (int)v["Id"] == (int)id)["TitleFr"]).ToList();
            Assert.Equal(new[] { "Petit" }, SizesOf(variants[0]));
            Assert.Equal(new[] { "Grand" }, SizesOf(variants[1])); // in place of the size of the row it is cloned from
            // Not published: left out. A new product without a barcode takes none of the product before it.
            Assert.DoesNotContain(ImportTests.Rows("products"), p => (string)p["CodeRef"] == "cache-" + _tag);
            Assert.Single(ImportTests.Rows("products"), p => (string)p["CodeRef"] == "bas-" + _tag);
            Assert.Contains("Pas de fichier...", Post(client, "/admin/import/ImportShopify.aspx", "cmdUpload"));
        }
        [Fact]
        public void ShopifyPelvilorEnrichesTheProductsItFinds()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            // The format asserted below is read from an attribute named Format, which is created
            // here only when the database has none.
            if (!ImportTests.Rows("attributs").Any(a => (string)a["NameFr"] == "Format"))
            {
                Site.Insert("attributs", JsonConvert.SerializeObject(new { NameFr = "Format", Values = new object[0] }));
            }
            var barcode = "8" + _random.Next(10000000, 99999999) + "777";
            // Found by barcode. The default category 1 and the title it is given here are checked
            // below against what the import changes.
            var id = InsertProduct(new { Code = "PV" + _tag, TitleFr = "Tisane " + _tag, BarCode = barcode, Price = 6m, IdCategoryDefault = 1, IdCategories = new[] { 1 } });
            using (var site = new LocalSite())
            {
                site.Add("/tisane.png", Png);
                // A first row without a barcode is reported too.
                var export = "Handle,Title,Body (HTML),Vendor,Type,Tags,Published,Option1 Name,Option1 Value,Option2 Name,Option2 Value,Option3 Name,Option3 Value,Variant Barcode,Image Src\r\n"
                    + $"autre-{_tag},Autre {_tag},,,,,TRUE,,,,,,,,\r\n"
                    + $"tisane-{_tag},Tisane,,Herboriste {_tag},100 g {_tag},\"Tisanes {_tag}, Bio {_tag}\",TRUE,Title,Default Title,,,,,{barcode},{site.Root}/tisane.png\r\n"
                    + $"inconnu-{_tag},Inconnu {_tag},,,,,TRUE,,,,,,,99{barcode},\r\n";
                // Type becomes the Format value. The quoted Tags field, with its comma inside,
                // gives the categories, the first being the default. Vendor becomes the brand.
                var html = Post(client, "/admin/import/ImportShopifyPelvilor.aspx", "cmdUpload", "fileUploadProduct", Encoding.UTF8.GetBytes(export));
                // Only the row with the known barcode is saved; the row without a barcode and the
                // unknown one are not imported.
                Assert.Contains("1 produit(s) sauvegardé. 2 produit(s) non importé", html);
                // An unknown barcode is listed with its title.
                Assert.Contains($"99{barcode} Inconnu {_tag}", html);
            }
            var product = ImportTests.Data(Site.Scalar("select data from products where id = @id", new SqlParameter("@id", id)));
            var categories = ImportTests.Rows("category");
            string TitleOf(JToken idCategory) => (string)categories.Single(c => (int)c["Id"] == (int)idCategory)["TitleFr"];
            Assert.Equal("Herboriste " + _tag, TitleOf(product["IdCategoryBrand"]));
            Assert.Equal("Tisanes " + _tag, TitleOf(product["IdCategoryDefault"]));
            // IdCategories holds exactly the two tag categories; category 1 from the insert is
            // gone.
            Assert.Equal(new[] { "Bio " + _tag, "Tisanes " + _tag }, product["IdCategories"].Select(TitleOf).OrderBy(t => t));
            var format = ImportTests.Rows("attributs").First(a => (string)a["NameFr"] == "Format");
            Assert.Equal("100 g " + _tag, (string)format["Values"].Single(v => (int)v["Id"] == (int)product["AttributeValues"][(string)format["Id"]][0])["TitleFr"]);
            Assert.Equal(Png, (byte[])Site.Scalar("select data from images where id = @id", new SqlParameter("@id", (int)product["PictureId"])));
            // The title in the file does not replace the product's own title.
            Assert.Equal("Tisane " + _tag, (string)product["TitleFr"]);
        }
        // ---------- Snipcart ----------

        [Fact]
        public void SnipcartProductsAreImportedWithAProductPerFormat()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            // Images named in the JSON are looked up in this folder: "/" plus the tag's name is
            // taken relative to it.
            var folder = Path.Combine(Site.Root, "src", "App_Data", "import", "snipcart", "images");
            Directory.CreateDirectory(folder);
            var picture = Path.Combine(folder, _tag + ".png");
            File.WriteAllBytes(picture, Png);
            // One product with three variants, one of them without a format. A second product has
            // no variants and an image path that climbs out of the images folder.
            var json = JsonConvert.SerializeObject(new object[]
            {
                new
                {
                    id = "SC" + _tag, title = "Miel " + _tag, image = "/" + _tag + ".png", description = "Miel de fleurs", category = "Miels " + _tag, supplier = "Rucher " + _tag, taxable = false,
                    variants = new object[] { new { format = "250 g", price = "8.50" }, new { format = (string)null, price = "1" }, new { format = "500 g", price = "15" } },
                },
                new { id = "SS" + _tag, title = "Cire " + _tag, description = "Bloc", image = "/../../../Web.config" },
            });
            try
            {
                var html = Post(client, "/admin/import/ImportSnipCart.aspx", "cmdImport", "FileUpload1", Encoding.UTF8.GetBytes(json));
                // Three saved: the two variants with a format and the product without variants.
                // The variant without a format creates none.
                Assert.Contains("3 produit sauvegardé", html);
                // The climbing path is refused with a message instead of being read.
                Assert.Contains("Chemin d'image invalide", html);
            }
            finally
            {
                File.Delete(picture);
            }
            // Variant products take the id plus -1 and -2, in the order of the variants that have
            // a format.
            var small = Product($"SC{_tag}-1");
            var large = Product($"SC{_tag}-2");
            Assert.Equal(8.50m, (decimal)small["Price"]);
            Assert.Equal(15m, (decimal)large["Price"]);
            Assert.Equal("Miel " + _tag, (string)large["TitleFr"]);
            Assert.Equal("Miel de fleurs", (string)small["DescriptionFr"]);
            Assert.Equal("Miels " + _tag, (string)ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)small["IdCategoryDefault"])["TitleFr"]);
            Assert.Equal("Rucher " + _tag, (string)ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)small["IdCategoryBrand"])["TitleFr"]);
            Assert.Equal(Png, (byte[])Site.Scalar("select data from images where id = @id", new SqlParameter("@id", (int)small["PictureId"])));
            var format = ImportTests.Rows("attributs").First(a => (string)a["NameFr"] == "Format");
            Assert.Equal("500 g", (string)format["Values"].Single(v => (int)v["Id"] == (int)large["AttributeValues"][(string)format["Id"]][0])["TitleFr"]);
            // Without variants: one product of the id, at price 0.
            var wax = Product("SS" + _tag);
            Assert.Equal(0m, (decimal)wax["Price"]);
            // The refused image leaves the product with PictureId 0.
            Assert.Equal(0, (int)wax["PictureId"]);
            Assert.Contains("Fichier manquant", Post(client, "/admin/import/ImportSnipCart.aspx", "cmdImport"));
        }
        // ---------- Square ----------

        [Fact]
        public void SquareItemLibraryIsImportedAndItsStockAdjusted()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            string token1 = "T1" + _tag, token2 = "T2" + _tag;
            // Tax columns Y and Y give tax code S, N and N give Z; Current Quantity Boutique is
            // one store's stock.
            var header = "Token,Item Name,Description,Category,SKU,Price,Tax - TPS (5%),Tax - TVQ (9.975%),Current Quantity Boutique\r\n";
            var export = header
                + $"{token1},Savon {_tag},Savon doux,Soins {_tag},S{_tag},4.50,Y,Y,5\r\n"
                + $"{token2},Savon lavande {_tag},,Soins {_tag},L{_tag},5.00,N,N,0\r\n";
            var html = Post(client, "/admin/import/ImportSquare.aspx", "cmdImport", "FileUploadImport", Encoding.UTF8.GetBytes(export));
            Assert.Contains("Sauvegarde de 2 produits", html);
            // The token is kept as CodeRef, which is how the second import finds the same product.
            var soap = ImportTests.Rows("products").Single(p => (string)p["CodeRef"] == token1);
            var lavender = ImportTests.Rows("products").Single(p => (string)p["CodeRef"] == token2);
            Assert.Equal(4.50m, (decimal)soap["Price"]);
            // The SKU becomes the barcode.
            Assert.Equal("S" + _tag, (string)soap["BarCode"]);
            Assert.Equal("S", (string)soap["TaxCode"]);
            Assert.Equal("Z", (string)lavender["TaxCode"]);
            // An empty description is the row before's.
            Assert.Equal("Savon doux", (string)lavender["DescriptionFr"]);
            Assert.Equal("Soins " + _tag, (string)ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)soap["IdCategoryDefault"])["TitleFr"]);
            // The stock of the file against the product's (0): one adjustment of -5.
            Assert.Equal(-5m, Convert.ToDecimal(Site.Scalar("select sum(Qty) from OrderLine where idProduct = @p", new SqlParameter("@p", (int)soap["Id"]))));

            // Imported again: the same products (by token), updated.
            Post(client, "/admin/import/ImportSquare.aspx", "cmdImport", "FileUploadImport", Encoding.UTF8.GetBytes(header + $"{token1},Savon {_tag},Savon doux,Soins {_tag},S{_tag},4.75,Y,Y,5\r\n"));
            // The second import changes only the price, from 4.50 to 4.75, and the single match
            // shows no second product was made.
            Assert.Equal(4.75m, (decimal)ImportTests.Rows("products").Single(p => (string)p["CodeRef"] == token1)["Price"]);
            // With no file posted, the page answers with its no-file message.
            Assert.Contains("Pas de fichier", Post(client, "/admin/import/ImportSquare.aspx", "cmdImport"));
        }

        [Fact]
        public void SquareApiImportCreatesProductsWithPictureAndStockFromTheStandIn()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            using (var site = new LocalSite())
            {
                site.Add("/bougie.png", Png);
                // A catalog in the API's object shape: an IMAGE object, an ITEM with two
                // ITEM_VARIATION objects priced in cents, and a stock count for the first
                // variation only.
                var catalog = new
                {
                    objects = new object[]
                    {
                        new { type = "IMAGE", id = "IMG" + _tag, image_data = new { url = site.Root + "/bougie.png" } },
                        new
                        {
                            type = "ITEM", id = "IT" + _tag,
                            item_data = new
                            {
                                name = "Bougie " + _tag, description = "Cire d'abeille", image_ids = new[] { "IMG" + _tag },
                                variations = new object[]
                                {
                                    new { type = "ITEM_VARIATION", id = "V1" + _tag, item_variation_data = new { name = "Petite", sku = "B1" + _tag, price_money = new { amount = 1200, currency = "CAD" } } },
                                    new { type = "ITEM_VARIATION", id = "V2" + _tag, item_variation_data = new { name = "Grande", sku = "B2" + _tag, price_money = new { amount = 2500, currency = "CAD" } } },
                                },
                            },
                        },
                    },
                    counts = new object[] { new { catalog_object_id = "V1" + _tag, state = "IN_STOCK", quantity = "7" } },
                };
                using (var standIn = new HttpClient())
                {
                    // The catalog is stored on the local service the PUT targets, which the import
                    // then reads. The import is not run unless the PUT succeeds.
                    Assert.True(standIn.PutAsync("http://127.0.0.1:8194/stand-in/catalog", new StringContent(JsonConvert.SerializeObject(catalog))).Result.IsSuccessStatusCode);
                }
                // The key field plus three options: create new products, fetch their photos and
                // import their stock.
                var html = Post(client, "/admin/import/ImportSquare.aspx", "cmdImportViaApiKey", fields: new Dictionary<string, string>
                {
                    ["txtSquareApikey"] = "EAAA-stand-in", ["chkImportNew"] = "on", ["chkImportPhotos"] = "on", ["chkImportInventory"] = "on",
                });
                Assert.Contains("produit(s) créé(s)", html);
            }
            var small = ImportTests.Rows("products").Single(p => (string)p["CodeRef"] == "V1" + _tag);
            var large = ImportTests.Rows("products").Single(p => (string)p["CodeRef"] == "V2" + _tag);
            // A variation's title is the item name followed by the variation name.
            Assert.Equal("Bougie " + _tag + " Petite", (string)small["TitleFr"]);
            // 1200 cents give 12 and 2500 give 25.
            Assert.Equal(12m, (decimal)small["Price"]);
            Assert.Equal(25m, (decimal)large["Price"]);
            Assert.Equal("B2" + _tag, (string)large["BarCode"]);
            Assert.Equal("Cire d'abeille", (string)large["DescriptionFr"]);
            // The count of 7 belongs to the first variation and goes into its first inventory
            // entry.
            Assert.Equal(7m, (decimal)small["Inventories"].First.First["Qty"]);
            Assert.Equal(Png, (byte[])Site.Scalar("select data from images where id = @id", new SqlParameter("@id", (int)small["PictureId"])));
        }

        // ---------- RetailPoint ----------

        private const string RetailPage = "/admin/import/ImportRetailPoint.aspx";
        /// <summary>
        /// cdscale ties a line file's values to matrix rows, numseq numbers a value within its
        /// scale, and DELETED 1 drops that value.
        /// </summary>
        private const string RetailLines = "cdscale,numseq,descript,scaledesc,DELETED\r\n";
        /// <summary>
        /// Each matrix row is one product. NumSeqX, NumSeqY and NumSeqZ pick values from the
        /// scale's X, Y and Z lines, and QteEnMain is its stock.
        /// </summary>
        private const string RetailMatrix = "rp_barcode,CdProduit,numprodfou,DESCRIPTL1,COUTRFOU,PRIX1,CDFOURN,datecreati,DEPARTMENT,SUBDEPARTM,SEASON,specificat,cdscale,NumSeqX,NumSeqY,NumSeqZ,QteEnMain\r\n";
        /// <summary>
        /// cdclient is the customer's number in the export, used to tie gift cards and credit notes
        /// to the customer.
        /// </summary>
        private const string RetailCustomers = "cdclient,email,prenom,nomfamille,lignedadd1,lignedadd2,appartemen,cdville,cdprovet,cdpays,codepostal,tel,telautre,memo,datecreati,fidelpoints,consent_pub,creditf,accountbal\r\n";
        /// <summary>
        /// NOTEORCERT tells a gift card (1) from a credit note (2); GIFTSTAT ACTIVE or USED decides
        /// whether the row is kept.
        /// </summary>
        private const string RetailGifts = "GIFTSTAT,CDCLIENT,CURRENTVAL,STARTVALUE,DSOLD,NOTEORCERT,NUMBER\r\n";

        /// <summary>
        /// A twelve-digit barcode: 6, then five random digits, then six.
        /// </summary>
        private string Barcode() => "6" + _random.Next(10000, 99999) + _random.Next(100000, 999999);

        // Rows written since the test began (a reset table may give its ids again while other tables keep their rows).
        private int _lastLine, _lastCredit;

        private void MarkLastRows()
        {
            // Taken before the import, so StockMoved and the credit sums read only rows written
            // since.
            _lastLine = Convert.ToInt32(Site.Scalar("select isnull(max(id), 0) from OrderLine"));
            _lastCredit = Convert.ToInt32(Site.Scalar("select isnull(max(id), 0) from credit"));
        }

        /// <summary>
        /// Stock added shows as a negative quantity, so 5 units added read as -5. An empty result
        /// reads as 0.
        /// </summary>
        private decimal StockMoved(int idProduct) => Convert.ToDecimal(Site.Scalar("select isnull(sum(Qty), 0) from OrderLine where idProduct = @p and id > @l", new SqlParameter("@p", idProduct), new SqlParameter("@l", _lastLine)));

        private static string AttributValue(JObject product, string attributName)
        {
            var attribut = ImportTests.Rows("attributs").Single(a => (string)a["NameFr"] == attributName);
            // The attribute id becomes text because AttributeValues is keyed by strings. Only the
            // product's first value for the attribute is read, and a missing key throws.
            var idValue = (int)product["AttributeValues"][((int)attribut["Id"]).ToString()][0];
            return (string)attribut["Values"].Single(v => (int)v["Id"] == idValue)["TitleFr"];
        }

        [Fact]
        public void RetailPointMigrationImportsProductsCustomersStockGiftCardsAndCredits()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            MarkLastRows();
            // A random scale number makes the attributes X plus the scale and Y plus the scale
            // belong to this test alone.
            var scale = _random.Next(10000, 99999).ToString();
            string red = Barcode(), blue = Barcode(), n = _random.Next(100000, 999999).ToString(), email = $"rp-{_tag}@example.com";
            var idClient = _random.Next(1000000, 9999999);
            // The X file drops VERT, marked deleted. The Y file's second value has an empty label,
            // so GRAND comes from its scaledesc. The third matrix row has no barcode. The gift
            // file holds an active card with value left, an active credit note, a used card, and a
            // row for an unknown customer.
            var files = new Dictionary<string, byte[]>
            {
                // A deleted line is skipped; a line without its label takes the scale's description.
                ["uploadFileLineX"] = Default(RetailLines + $"{scale},1,ROUGE,,0\r\n{scale},2,BLEU,,0\r\n{scale},3,VERT,,1\r\n"),
                ["uploadFileLineY"] = Default(RetailLines + $"{scale},1,PETIT,,0\r\n{scale},2,,GRAND,0\r\n"),
                ["uploadFileMatrix"] = Default(RetailMatrix
                    + $"{red},RP{_tag},F-{_tag},CHANDAIL LAINE,12.50,29.99,TRICOTS {n},15/3/2024,VETEMENTS {n},CHANDAILS {n},HIVER,Laine douce,{scale},1,1,0,5\r\n"
                    + $"{blue},RP{_tag},F-{_tag},CHANDAIL LAINE,12.50,29.99,TRICOTS {n},15/3/2024,VETEMENTS {n},CHANDAILS {n},HIVER,Laine douce,{scale},2,2,0,3\r\n"
                    + $",RPX{_tag},,SANS CODE,1,2,,,,,,,,0,0,0,1\r\n"),
                ["uploadFileCustomer"] = Default(RetailCustomers
                    + $"{idClient},{email},MARIE,TREMBLAY,12 RUE PRINCIPALE,,3,QUEBEC,QC,CA,G1A 1A1,418-555-0101,418-555-0102,Cliente fidèle,2/1/2020,150,True,25.00,5.00\r\n"),
                ["uploadFileGiftCardAndCreditNote"] = Default(RetailGifts
                    + $"ACTIVE,{idClient},40.00,50.00,2023-11-20,1,RPG{_tag}\r\nACTIVE,{idClient},0,15.00,2023-10-05,2,RPC{_tag}\r\nUSED,{idClient},0,20.00,2023-01-01,1,RPU{_tag}\r\n"
                    + $"ACTIVE,{idClient + 1},0,12.00,2023-10-05,2,RPN{_tag}\r\n"),
            };
            var html = PostFiles(client, RetailPage, "cmdGo", files);
            // Each message is one summary line. "ne trouve pas le client" comes from the row for
            // idClient + 1, and "Ignoré: 1" from the used card.
            foreach (var message in new[] { "ne trouve pas le client", "Importation de 2 X", "Importation de 2 Y", "Création de 2 nouveaux produits", "Ajoute d'inventaire pour 2 produits", "Produits sans code à barre (ignoré): 1", "Nouveaux clients: 1", "Note de crédit: 1", "Cartes cadeaux importés: 1", "Notes de crédit importés: 1", "Ignoré: 1" })
            {
                Assert.Contains(message, html);
            }

            var products = ImportTests.Rows("products").Where(p => (string)p["Code"] == "RP" + _tag).ToList();
            var redOne = products.Single(p => (string)p["BarCode"] == red);
            var blueOne = products.Single(p => (string)p["BarCode"] == blue);
            // The title in capitals becomes title case, word by word.
            Assert.Equal("Chandail Laine", (string)redOne["TitleFr"]);
            Assert.Equal(29.99m, (decimal)redOne["Price"]);
            Assert.Equal("F-" + _tag, (string)redOne["CodeSupplier"]);
            // datecreati is read day first.
            Assert.Equal(new DateTime(2024, 3, 15), (DateTime)redOne["DateCreated"]);
            var category = ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)redOne["IdCategoryDefault"]);
            // SUBDEPARTM becomes the default category, a child of the DEPARTMENT category.
            Assert.Equal("Chandails " + n, (string)category["TitleFr"]);
            Assert.Equal("Vetements " + n, (string)ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)category["IdParent"])["TitleFr"]);
            // CDFOURN becomes the brand.
            Assert.Equal("Tricots " + n, (string)ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)redOne["IdCategoryBrand"])["TitleFr"]);
            Assert.Equal("Rouge", AttributValue(redOne, "X" + scale));
            Assert.Equal("Petit", AttributValue(redOne, "Y" + scale));
            Assert.Equal("Bleu", AttributValue(blueOne, "X" + scale));
            Assert.Equal("Grand", AttributValue(blueOne, "Y" + scale));
            // SEASON goes to an attribute named Saison; case is ignored.
            Assert.Equal("Hiver", AttributValue(blueOne, "Saison"), ignoreCase: true);
            // QteEnMain gives 5 and 3 units, recorded as -5 and -3.
            Assert.Equal(-5m, StockMoved((int)redOne["Id"]));
            Assert.Equal(-3m, StockMoved((int)blueOne["Id"]));
            var productPage = Site.Get($"/Product.aspx?id={(int)redOne["Id"]}");
            // Product.aspx answers with a redirect, and following its Location gives the product's
            // page.
            Assert.Contains("Chandail Laine", Site.Text(Site.Get(productPage.Headers.Location.ToString())));

            var customer = ImportTests.Rows("customer").Single(c => (string)c["Email"] == email);
            // cdclient is kept as IdReferrer, which is how a later import finds the customer by
            // number.
            Assert.Equal(idClient, (int)customer["IdReferrer"]);
            Assert.Equal("Marie", (string)customer["FirstName"]);
            Assert.Equal("Tremblay", (string)customer["LastName"]);
            // The appartemen column is added to the address after "#".
            Assert.Equal("12 Rue Principale #3", (string)customer["Address1"]);
            Assert.Equal("Quebec", (string)customer["City"]);
            // telautre becomes Cell.
            Assert.Equal("418-555-0102", (string)customer["Cell"]);
            Assert.Equal(150, (int)customer["Points"]);
            // consent_pub True turns the newsletter on.
            Assert.True((bool)customer["Newsletter"]);
            // Read day first: 2/1 gives day 2 of month 1.
            Assert.Equal(new DateTime(2020, 1, 2), (DateTime)customer["DateCreated"]);
            var idCustomer = new SqlParameter("@c", (int)customer["Id"]);
            // Credit: creditf - accountbal; the credit note: its value taken, on its date.
            Assert.Equal(20m, Convert.ToDecimal(Site.Scalar("select sum(Amount) from credit where IdCustomer = @c and Amount > 0 and id > @k", idCustomer, new SqlParameter("@k", _lastCredit))));
            // The credit note's start value of 15 is recorded as -15 on the date of its row.
            Assert.Equal(new DateTime(2023, 10, 5), (DateTime)Site.Scalar("select [Date] from credit where IdCustomer = @c and Amount = -15 and id > @k", new SqlParameter("@c", (int)customer["Id"]), new SqlParameter("@k", _lastCredit)));
            // The active card keeps its current value of 40, not its start value of 50.
            Assert.Equal(40m, Convert.ToDecimal(Site.Scalar("select amount from gift where number = @n and [date] = '2023-11-20' and userid = @c", new SqlParameter("@n", "RPG" + _tag), new SqlParameter("@c", (int)customer["Id"]))));
            // Neither the used card nor the credit note becomes a gift card.
            Assert.Equal(0, Site.Count("select count(*) from gift where number in (@u, @c)", new SqlParameter("@u", "RPU" + _tag), new SqlParameter("@c", "RPC" + _tag)));
            Assert.Contains("RPG" + _tag, client.GetStringAsync("/admin/GiftCards.aspx").Result);

            // Combining lines needs the X, Y and Z files, so sending the matrix alone with
            // chkCombineXYZ gives this message.
            Assert.Contains("Vous devrez fournir les fichiers X, y et Z", PostFiles(client, RetailPage, "cmdGo", new Dictionary<string, byte[]> { ["uploadFileMatrix"] = Default(RetailMatrix) }, "chkCombineXYZ"));
        }

        [Fact]
        public void RetailPointMissingProductsAreListedThenTheirStockImportedAlone()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            MarkLastRows();
            // The list of products to reimport is written as a file beside the page. It is deleted
            // before and after the test so no list from another run is read.
            var file = Path.Combine(Site.Root, "src", "admin", "import", "products-to-reimport.txt");
            // Saved so the finally block can put the setting back.
            var groupBy = Site.Scalar("select value from settings where [key] = 'GroupBy'") as string;
            var scale = "T" + _random.Next(10000, 99999);
            // An X attribute built by hand, with values 1 Rouge and 2 Bleu; its id keys the
            // products' AttributeValues.
            var x = Site.Insert("attributs", $"{{\"NameFr\":\"X{scale}\",\"IsMatrix\":true,\"Values\":[{{\"Id\":1,\"TitleFr\":\"Rouge\"}},{{\"Id\":2,\"TitleFr\":\"Bleu\"}}]}}");
            // Two products with the same code, told apart only by their X value.
            var red = InsertProduct(new { Code = "RM" + _tag, TitleFr = "Tuque", AttributeValues = new Dictionary<string, int[]> { [x.ToString()] = new[] { 1 } } });
            var blue = InsertProduct(new { Code = "RM" + _tag, TitleFr = "Tuque", AttributeValues = new Dictionary<string, int[]> { [x.ToString()] = new[] { 2 } } });
            // A matrix row for code RM with cost 5 and price 10, giving the scale, the X value, Y
            // and Z at 0, and qty as QteEnMain.
            string Row(int value, int qty, string rowScale = null) => $",RM{_tag},,TUQUE,5,10,,1/1/2024,,,,,{rowScale ?? scale},{value},0,0,{qty}\r\n";
            try
            {
                File.Delete(file);
                // Listed: the rows in stock whose scale is not a number, as code-x-y-z.
                var html = PostFiles(client, RetailPage, "cmdImportMatricIdNotDigit", new Dictionary<string, byte[]> { ["uploadFileMatrix"] = Default(RetailMatrix + Row(1, 4) + Row(2, 0) + Row(3, 2, "12345") + Row(4, 2, "")) });
                // Of the four rows, only X 1 is listed: X 2 has no stock, 12345 is a number, and
                // the empty scale is not listed.
                Assert.Contains("1 produits", html);
                // The file holds a JSON array of code-x-y-z strings; X 1, Y 0 and Z 0 give RM plus
                // the tag and -1-0-0.
                Assert.Equal(new[] { $"RM{_tag}-1-0-0" }, JsonConvert.DeserializeObject<string[]>(File.ReadAllText(file)));
                // The page shows how many products are still missing.
                Assert.Contains("Produits manquants: 1", client.GetStringAsync(RetailPage).Result);

                // Part 4: the stock of the listed products only, found by code and X value.
                html = PostFiles(client, RetailPage, "cmdGo", new Dictionary<string, byte[]> { ["uploadFileMatrix"] = Default(RetailMatrix + Row(1, 7) + Row(2, 9)) }, "chkOnlyInventory", "chkYOver1000Only");
                // chkOnlyInventory limits the run to stock, and chkYOver1000Only, part 4, keeps
                // only the listed products.
                Assert.Contains("Ajoute d'inventaire pour 1 produits", html);
                // Only the red product is listed, so its 7 units moved and the blue product's 9
                // did not.
                Assert.Equal(-7m, StockMoved(red));
                Assert.Equal(0m, StockMoved(blue));
                // The order holding the stock line has notes ending in " partie 4".
                Assert.EndsWith(" partie 4", (string)ImportTests.Data(Site.Scalar("select data from [Order] where id = (select max(idOrder) from OrderLine where idProduct = @p)", new SqlParameter("@p", red)))["Notes"]);

                File.Delete(file);
                // Part 4 without its list file stops with a missing-file message.
                Assert.Contains("Manque le fichier", PostFiles(client, RetailPage, "cmdGo", new Dictionary<string, byte[]> { ["uploadFileMatrix"] = Default(RetailMatrix + Row(2, 9)) }, "chkOnlyInventory", "chkYOver1000Only"));
                // Without part 4, every product of the file found by its code and X value.
                Assert.Contains("Ajoute d'inventaire pour 1 produits", PostFiles(client, RetailPage, "cmdGo", new Dictionary<string, byte[]> { ["uploadFileMatrix"] = Default(RetailMatrix + Row(2, 9)) }, "chkOnlyInventory"));
                // Without part 4, the row's code and X value 2 find the blue product, which gets 9
                // units.
                Assert.Equal(-9m, StockMoved(blue));
            }
            finally
            {
                File.Delete(file);
                // The inventory-only import sets GroupBy to Name for the whole site: put it back.
                if (groupBy != "1")
                {
                    // Only when the saved value differs from the 1 the import leaves; the restart
                    // makes the site read the setting again.
                    Site.SetSetting("GroupBy", groupBy);
                    Site.Restart();
                }
            }
        }

        [Fact]
        public void RetailPointMatchesProductsByBarcodeCustomersByEmailThenNumberAndCombinesLines()
        {
            var client = Site.SignedIn(Permission.ProductAdd | Permission.CustomerManagementEdit);
            MarkLastRows();
            // The first store id in the page's select list keys the seeded inventories.
            var idStore = int.Parse(System.Text.RegularExpressions.Regex.Match(client.GetStringAsync(RetailPage).Result, "<option[^>]*value=\"(\\d+)\"").Groups[1].Value);
            var scale = _random.Next(10000, 99999).ToString();
            string known = Barcode(), same = Barcode(), combined1 = Barcode(), combined2 = Barcode(), label = "NOIR " + _random.Next(100000, 999999);
            // Both known products start with 2 units in that store.
            var inventory = new Dictionary<string, object> { [idStore.ToString()] = new { Qty = 2m } };
            var knownId = InsertProduct(new { Code = "RK" + _tag, TitleFr = "Connu", BarCode = known, Inventories = inventory });
            var sameId = InsertProduct(new { Code = "RS" + _tag, TitleFr = "Pareil", BarCode = same, Inventories = inventory });
            // One customer is known by e-mail, the other by its IdReferrer number.
            int byNumber = _random.Next(1000000, 9999999), byEmail = _random.Next(1000000, 9999999);
            var email = $"rpk-{_tag}@example.com";
            // This customer already holds 5 in credit.
            var emailId = Site.Insert("customer", JsonConvert.SerializeObject(new { FirstName = "Ancien", LastName = "E" + _tag, Email = email, Credit = 5m }));
            var numberId = Site.Insert("customer", JsonConvert.SerializeObject(new { FirstName = "Ancien", LastName = "N" + _tag, IdReferrer = byNumber }));
            // Both X and Y take the value given; Z is 0.
            string Row(string barcode, string code, string rowScale, int value, int qty) => $"{barcode},{code},,NOUVEAU,1,2,,1/1/2024,,,,,{rowScale},{value},{value},0,{qty}\r\n";

            // The first matrix row has a known barcode and stock 5; the second has the other known
            // barcode, an empty scale and stock 2. The second gift row has neither a current nor a
            // start value.
            var html = PostFiles(client, RetailPage, "cmdGo", new Dictionary<string, byte[]>
            {
                ["uploadFileLineY"] = Default(RetailLines + $"{scale},1,PETIT,,0\r\n"),
                ["uploadFileMatrix"] = Default(RetailMatrix + Row(known, "AUTRE", scale, 1, 5) + Row(same, "AUTRE", "", 0, 2)),
                ["uploadFileCustomer"] = Default(RetailCustomers + $"{byEmail},{email},JULIE,E{_tag},,,,,,,,,,,,0,False,25,5\r\n{byNumber},,PAUL,N{_tag},,,,,,,,,,,,0,False,0,0\r\n"),
                ["uploadFileGiftCardAndCreditNote"] = Default(RetailGifts + $"ACTIVE,{byNumber},0,30,2023-01-02,1,RPK{_tag}\r\nACTIVE,{byNumber},0,0,2023-01-02,1,RPZ{_tag}\r\n"),
            });
            // Known barcodes: no new product, the Y line added where missing, the stock difference counted.
            Assert.Contains("Pas de nouveau produit créé", html);
            // The known products keep their own codes even though the file gives AUTRE.
            Assert.Contains("Mise à jour de 1 produits", html);
            Assert.Contains("Produits sans changement de quantité en inventaire: 1", html);
            var knownProduct = ImportTests.Data(Site.Scalar("select data from products where id = @id", new SqlParameter("@id", knownId)));
            Assert.Equal("Petit", AttributValue(knownProduct, "Y" + scale));
            // A stock of 5 in the file against 2 stored gives 3 added, read as -3.
            Assert.Equal(-3m, StockMoved(knownId));
            // The same count as stored, so no line was written.
            Assert.Equal(0m, StockMoved(sameId));
            // Customers: found by e-mail, else by their RetailPoint number; the credit given is what they lack.
            Assert.Contains("Clients mis à jour: 2", html);
            // Found by e-mail and renamed from the file.
            var julie = Customers("E" + _tag).Single();
            Assert.Equal("Julie", (string)julie["FirstName"]);
            Assert.Equal(emailId, (int)julie["Id"]);
            // 25 minus 5 leaves 20 due; with 5 already held, 15 is given.
            Assert.Equal(15m, Convert.ToDecimal(Site.Scalar("select sum(Amount) from credit where IdCustomer = @c and id > @k", new SqlParameter("@c", (int)julie["Id"]), new SqlParameter("@k", _lastCredit))));
            // With no e-mail in its row, this customer is found by number.
            Assert.Equal(numberId, (int)Customers("N" + _tag).Single()["Id"]);
            // A card without its current value takes its start value; one with neither is ignored.
            Assert.Contains("Ignoré: 1", html);
            // The card with no current value takes its start value of 30 and goes to the customer
            // found by number.
            Assert.Equal(30m, Convert.ToDecimal(Site.Scalar("select amount from gift where number = @n and userid = @c", new SqlParameter("@n", "RPK" + _tag), new SqlParameter("@c", numberId))));

            // Combined lines: one attribute X whose values are the labels, the scales' numbers mapped to them.
            string scale1 = _random.Next(10000, 99999).ToString(), scale2 = _random.Next(10000, 99999).ToString();
            // scale1 holds the label as value 1, and scale2 holds it as value 2 after BLANC.
            html = PostFiles(client, RetailPage, "cmdGo", new Dictionary<string, byte[]>
            {
                ["uploadFileLineX"] = Default(RetailLines + $"{scale1},1,{label},,0\r\n{scale2},1,BLANC,,0\r\n{scale2},2,{label},,0\r\n"),
                ["uploadFileMatrix"] = Default(RetailMatrix + Row(combined1, "RC" + _tag, scale1, 1, 0) + Row(combined2, "RC" + _tag, scale2, 2, 0)),
            }, "chkCombineXYZ");
            // Both barcodes are new, so two products are created.
            Assert.Contains("Création de 2 nouveaux produits", html);
            // The label in title case: NOIR plus its digits becomes Noir plus the same digits.
            var labelTitle = "Noir " + label.Substring(5);
            Assert.Equal(labelTitle, AttributValue(ImportTests.Rows("products").Single(p => (string)p["BarCode"] == combined1), "X"));
            // Both products point to the same value of the single X attribute, though their scales
            // and X positions differ.
            Assert.Equal(labelTitle, AttributValue(ImportTests.Rows("products").Single(p => (string)p["BarCode"] == combined2), "X"));
        }
    }
}
