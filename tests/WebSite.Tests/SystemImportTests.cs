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
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        private readonly Random _random = new Random();

        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        private HttpClient SignedIn()
        {
            var password = "Secret-" + Guid.NewGuid().ToString("N");
            Site.Insert("Employees", JsonConvert.SerializeObject(new Employee { Username = "imports2-" + _tag, PasswordEncrypted = Employee.ComputeMd5WithSeed(password), Permissions = Permission.ProductAdd | Permission.CustomerManagementEdit }));
            var client = Site.Client(new CookieContainer());
            var response = WebForm.Post(client, "/admin/Login.aspx?ReturnUrl=%2fadmin%2fDefault.aspx", new Dictionary<string, string> { ["txtPassword"] = password }, "cmdConnect");
            Assert.Equal("/admin/Default.aspx", response.Headers.Location?.ToString());
            return client;
        }

        /// <summary>Opens the page and clicks the button, sending the file in the upload control given (none when null).</summary>
        private static string Post(HttpClient client, string path, string buttonId, string fileId = null, byte[] file = null, Dictionary<string, string> fields = null)
        {
            var html = client.GetStringAsync(path).Result;
            return ImportTests.Submit(client, path, html, fields ?? new Dictionary<string, string>(), buttonId, fileId, file ?? (fileId == null ? null : new byte[0]));
        }

        private static JObject Product(string code) => ImportTests.Data(Site.Scalar("select data from products where code = @c", new SqlParameter("@c", code)));

        private static int ProductId(string code) => (int)Site.Scalar("select id from products where code = @c", new SqlParameter("@c", code));

        private static List<JObject> Customers(string lastName) => ImportTests.Rows("customer").Where(c => (string)c["LastName"] == lastName).ToList();

        private static int InsertProduct(object product)
        {
            var id = Site.Insert("products", JsonConvert.SerializeObject(product));
            Site.Scalar("update products set code = @c where id = @id", new SqlParameter("@c", (string)JObject.FromObject(product)["Code"]), new SqlParameter("@id", id));
            return id;
        }

        private string Phone() => "418" + _random.Next(2000000, 9999999);

        private static byte[] Latin1(string text) => Encoding.GetEncoding(1252).GetBytes(text);

        // ---------- Avantage ----------

        [Fact]
        public void AvantageCustomersAreImportedFromTheReport()
        {
            var client = SignedIn();
            string phone = Phone(), cell = Phone();
            var report = "Avantage,,,\r\nListe générale des clients,,,\r\n"
                + $"{phone},PIERRE LAVOIE {_tag} #12,12 rue Principale,(418) {cell.Substring(3)}\r\n"
                + ",,Québec,\r\n";
            var html = Post(client, "/admin/import/ImportAvantage.aspx", "cmdImportCustomer", "FileUploadCustomer", Latin1(report));
            Assert.Contains("Nouveau: 1, existant: 0", html);
            var customer = Customers(_tag).Single();
            Assert.Equal("Pierre Lavoie", (string)customer["FirstName"]);
            Assert.Equal(Util.PhoneNumberFormatting(phone), (string)customer["Phone"]);
            Assert.Equal(Util.PhoneNumberFormatting(cell.Substring(3)), (string)customer["Cell"]);
            Assert.Equal("12 rue Principale", (string)customer["Address1"]);
            Assert.Equal("Québec", (string)customer["City"]);
        }

        [Fact]
        public void AvantageSkipsImplausibleAndKnownPhonesAndNeedsAFile()
        {
            var client = SignedIn();
            var known = Phone();
            Site.Insert("customer", JsonConvert.SerializeObject(new { FirstName = "Connu", LastName = "K" + _tag, Phone = Util.PhoneNumberFormatting(known) }));
            // The report gives the known number without its area code: its last seven digits match.
            var report = "Liste générale des clients,,,\r\n"
                + $"1999999,Trop Court A{_tag},1 rue,\r\n"
                + $"{known.Substring(3)},Déjà Connu B{_tag},2 rue,\r\n";
            var html = Post(client, "/admin/import/ImportAvantage.aspx", "cmdImportCustomer", "FileUploadCustomer", Latin1(report));
            Assert.Contains("rejected: 1999999", html);
            Assert.Contains("Nouveau: 0, existant: 1", html);
            Assert.Empty(Customers("A" + _tag));
            Assert.Empty(Customers("B" + _tag));
            Assert.Contains("Pas de fichier...", Post(client, "/admin/import/ImportAvantage.aspx", "cmdImportCustomer"));
        }

        [Fact]
        public void AvantageProductsAreCreatedUnderTheirSupplierAndStockOfKnownOnesIsAdded()
        {
            var client = SignedIn();
            var known = InsertProduct(new { Code = "AVK" + _tag, TitleFr = "Connu " + _tag, Price = 3m });
            var report = "Analyse des stocks par fournisseur,,,,\r\n"
                + $"FOURNISSEUR: 12 Acme {_tag},,,,\r\n"
                + $"AVN{_tag},PELLE RONDE,Jardin {_tag},10.50,19.99\r\n"
                + ",Stock actuel: 7,,,\r\n"
                + $"AVK{_tag},Connu,Jardin {_tag},1,3\r\n"
                + ",Stock actuel: 4,,,\r\n";
            var html = Post(client, "/admin/import/ImportAvantage.aspx", "cmdImportProducts", "FileUploadProducts", Latin1(report));
            Assert.Contains("Nouveau produit: 1. Existant: 1", html);
            var product = Product("AVN" + _tag);
            Assert.Equal("Pelle ronde", (string)product["TitleFr"]);
            Assert.Equal(19.99m, (decimal)product["Price"]);
            Assert.Equal(10.50m, (decimal)product["CostMaterial"]);
            Assert.Equal(7m, (decimal)product["Inventories"].First.First["Qty"]);
            var supplier = ImportTests.Rows("category").Single(c => (string)c["TitleFr"] == "Acme " + _tag);
            Assert.Equal((int)supplier["Id"], (int)product["IdCategorySuppliers"][0]);
            Assert.Equal("Jardin " + _tag, (string)ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)product["IdCategoryDefault"])["TitleFr"]);
            Assert.Equal(-4m, Convert.ToDecimal(Site.Scalar("select sum(Qty) from OrderLine where idProduct = @p", new SqlParameter("@p", known))));
        }

        // ---------- Multi-line customers ----------

        [Fact]
        public void MultiLineCustomersAreImportedAndMatchedByEmailThenName()
        {
            var client = SignedIn();
            var email = $"multi-{_tag}@example.com";
            var byName = Site.Insert("customer", JsonConvert.SerializeObject(new { FirstName = "Paul", LastName = "N" + _tag }));
            var file = "Rapport,,,,,,,,,,\r\n"
                + "Clients,,,,,,,,,,\r\n"
                + "Nom,Rue 1,Rue 2,Ville,Province,Code postal,Téléphone,,Courriel,,Source\r\n"
                + $"Marie E{_tag},1 rue Une,app 2,Lévis,QC,G6V 1A1,418-555-0101,,{email},,Salon\r\n"
                + "Adresse d'expédition,9 rue Autre,,,,,,,,,\r\n"
                + ",,,,,,,,,,\r\n"
                + $"Paul N{_tag},5 rue Deux,,Québec,QC,G1A 1A1,,,,,Web\r\n";
            Post(client, "/admin/import/ImportClientMultiLigne.aspx", "cmdImport", "FileUpload1", Latin1(file));
            var marie = Customers("E" + _tag).Single();
            Assert.Equal(email, (string)marie["Email"]);
            Assert.Equal("1 rue Une", (string)marie["Address1"]);
            Assert.Equal("Lévis", (string)marie["City"]);
            Assert.Equal("418-555-0101", (string)marie["Phone"]);
            Assert.Equal("Salon", (string)marie["Source"]);
            var paul = Customers("N" + _tag).Single();
            Assert.Equal(byName, (int)paul["Id"]);
            Assert.Equal("5 rue Deux", (string)paul["Address1"]);
            Assert.Equal("Web", (string)paul["Source"]);

            // Again with the same e-mail under another name: the customer found by e-mail is updated.
            Post(client, "/admin/import/ImportClientMultiLigne.aspx", "cmdImport", "FileUpload1", Latin1($"x\r\nNom\r\nMarie F{_tag},3 rue Trois,,Lévis,QC,G6V 1A1,,,{email},,Salon\r\n"));
            Assert.Empty(Customers("E" + _tag));
            Assert.Equal((int)marie["Id"], (int)Customers("F" + _tag).Single()["Id"]);
            Assert.Contains("Pas de fichier...", Post(client, "/admin/import/ImportClientMultiLigne.aspx", "cmdImport"));
        }

        // ---------- Drupal site ----------

        /// <summary>A few pages of a Drupal catalogue served on 127.0.0.1: a listing in two pages, product pages, a picture.</summary>
        private sealed class DrupalSite : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly Dictionary<string, byte[]> _pages = new Dictionary<string, byte[]>();
            public readonly string Root;

            public DrupalSite()
            {
                var port = 20000 + new Random().Next(20000);
                Root = $"http://127.0.0.1:{port}";
                _listener.Prefixes.Add(Root + "/");
                _listener.Start();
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
                        var context = _listener.GetContext();
                        var found = _pages.TryGetValue(context.Request.Url.PathAndQuery, out var data);
                        context.Response.StatusCode = found ? 200 : 404;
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

        private static string DrupalProductPage(string description, string code, string picture) =>
            "<html><body><div class=\"views-field-field_description_produit\"><p>" + description + "</p><p>" + code + "</p><p>Fiche</p></div>"
            + "<div class=\"views-field-field_photos_produit\"><div><ul><li><a href=\"#\"><img typeof=\"foaf:Image\" src=\"" + picture + "\"></a></li></ul></div></div></body></html>";

        [Fact]
        public void DrupalSiteSetsDescriptionsAndPicturesOfKnownProducts()
        {
            var client = SignedIn();
            var known = InsertProduct(new { Code = "DR" + _tag, TitleFr = "Drupal " + _tag, Price = 5m });
            var withPicture = InsertProduct(new { Code = "DP" + _tag, TitleFr = "Avec photo " + _tag, Price = 5m, PictureId = 1, Pictures = new[] { 1 } });
            using (var site = new DrupalSite())
            {
                site.Add("/catalogue", "<html><body><ul><li class=\"pager-item\"><a href=\"/catalogue?page=1\">2</a></li></ul>"
                    + "<div class=\"views-field views-field-nothing\"><span><a href=\"/produit/1\">Un</a></span></div></body></html>");
                site.Add("/catalogue?page=1", "<html><body><div class=\"views-field views-field-nothing\"><span><a href=\"/produit/2\">Deux</a></span></div>"
                    + "<div class=\"views-field views-field-nothing\"><span><a href=\"/produit/3\">Trois</a></span></div></body></html>");
                site.Add("/produit/1", DrupalProductPage("Une belle description", "DR" + _tag, site.Root + "/photo.png"));
                site.Add("/produit/2", DrupalProductPage("Inconnu", "ZZ" + _tag, site.Root + "/photo.png"));
                site.Add("/produit/3", DrupalProductPage("Déjà illustré", "DP" + _tag, site.Root + "/absente.png"));
                site.Add("/photo.png", Png);
                var html = Post(client, "/admin/import/ImportDupralSite.aspx", "cmdFindPages", fields: new Dictionary<string, string> { ["txtUrlStart"] = site.Root + "/catalogue" });
                Assert.Contains("ZZ" + _tag + " /produit/2", html);
            }
            var product = Product("DR" + _tag);
            Assert.Equal("Une belle description", (string)product["DescriptionFr"]);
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
            var client = SignedIn();
            var folder = Path.Combine(Site.Root, "src", "App_Data", "photos_and_videos");
            var album = Path.Combine(folder, "album");
            Directory.CreateDirectory(album);
            var stamp = 1000000000 + _random.Next(100000000);
            var json = Path.Combine(album, _tag + ".json");
            var picture = Path.Combine(folder, _tag + ".png");
            File.WriteAllBytes(picture, Png);
            // Facebook writes its export's accents as escaped UTF-8 bytes, as this one.
            File.WriteAllText(json, "{\"name\":\"Album " + _tag + "\",\"photos\":["
                + "{\"uri\":\"photos_and_videos/" + _tag + ".png\",\"title\":\"Bol en c\\u00c3\\u00a9ramique " + _tag + "\",\"creation_timestamp\":" + stamp + "},"
                + "{\"uri\":\"photos_and_videos/" + _tag + ".png\",\"title\":\"\",\"creation_timestamp\":" + (stamp + 1) + "}]}");
            try
            {
                Post(client, "/admin/import/ImportFacebook.aspx", "cmdImport");
                var products = ImportTests.Rows("products").Where(p => (int?)p["IdReference"] == stamp).ToList();
                Assert.Equal("Bol en céramique " + _tag, (string)products.Single()["TitleFr"]);
                Assert.Equal(Png, (byte[])Site.Scalar("select data from images where id = @id", new SqlParameter("@id", (int)products.Single()["PictureId"])));
                Assert.Equal("Album " + _tag, (string)ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)products.Single()["IdCategoryDefault"])["TitleFr"]);
                Assert.Empty(ImportTests.Rows("products").Where(p => (int?)p["IdReference"] == stamp + 1));

                // A photo already imported (its timestamp is a product's reference) is not imported again.
                Post(client, "/admin/import/ImportFacebook.aspx", "cmdImport");
                Assert.Single(ImportTests.Rows("products").Where(p => (int?)p["IdReference"] == stamp));
            }
            finally
            {
                File.Delete(json);
                File.Delete(picture);
            }
        }
    }
}
