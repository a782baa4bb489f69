/*
 * Drives the admin one-time migration pages and endpoints through a client signed in with the
 * OneTimeImportation permission, then reads the affected rows straight from the database to check
 * them. Post imitates a browser: it fetches the page, maps each control id to its full form name,
 * and keeps every hidden field. It then sets the given values and the clicked button and sends
 * everything as multipart, with an optional file. Row and Rows parse each row's data column as
 * UTF-8 JSON. _tag marks the rows each test makes so they can be picked out of the shared
 * database.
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
using Newtonsoft.Json.Linq;
using Oblelor;
using Pos.Shared;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The one-time migration tools of admin/onetime, on files and data the tests make.</summary>
    public class OneTimeToolsTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own tag.
        /// </summary>
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        private static string Attribute(string tag, string name)
        {
            // The attribute name must follow whitespace, so data-name is not taken for name. The
            // value is HTML-decoded, since the form sends it back decoded.
            var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        /// <summary>Gets the page, then posts its form as a browser does (multipart with the file when one is sent); returns the answer.</summary>
        private static HttpResponseMessage Post(HttpClient client, string path, Dictionary<string, string> fieldsById, string buttonId, string fileId = null, byte[] file = null)
        {
            var html = client.GetStringAsync(path).Result;
            // Collects the names of every input, select and textarea. NameOf takes the first name
            // equal to the id or ending in $ plus the id, as nested control names do, and throws
            // when none matches.
            var names = Regex.Matches(html, "<(input|select|textarea)[^>]*>").Cast<Match>().Select(m => Attribute(m.Value, "name")).Where(n => n != null).ToList();
            string NameOf(string id) => names.First(n => n == id || n.EndsWith("$" + id));
            // Hidden inputs, such as the page's state fields, are sent back as they came; one
            // without a value attribute is sent as an empty string.
            var values = Regex.Matches(html, "<input[^>]*>").Cast<Match>().Where(m => Attribute(m.Value, "type") == "hidden")
                .ToDictionary(m => Attribute(m.Value, "name"), m => Attribute(m.Value, "value") ?? "");
            foreach (var field in fieldsById)
            {
                values[NameOf(field.Key)] = field.Value;
            }
            // The clicked button's name must be in the post for the page to run that button's
            // handler; the value itself does not matter.
            values[NameOf(buttonId)] = "ok";
            var content = new MultipartFormDataContent();
            foreach (var value in values)
            {
                content.Add(new StringContent(value.Value), value.Key);
            }
            if (file != null)
            {
                // The file part is always named import.txt, and fileId must be given whenever file
                // is.
                content.Add(new ByteArrayContent(file), NameOf(fileId), "import.txt");
            }
            return client.PostAsync(path, content).Result;
        }

        private static string Submit(HttpClient client, string path, Dictionary<string, string> fieldsById, string buttonId, string fileId = null, byte[] file = null)
        {
            var response = Post(client, path, fieldsById, buttonId, fileId, file);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return Site.Text(response);
        }

        /// <summary>
        /// Returns null for anything that is not a byte array, such as DBNull from a null data
        /// column, or null when no row came back.
        /// </summary>
        private static JObject Data(object bytes) => bytes is byte[] data ? JObject.Parse(Encoding.UTF8.GetString(data)) : null;

        private static JObject Row(string table, int id) => Data(Site.Scalar($"select data from {table} where id = @id", new SqlParameter("@id", id)));

        /// <summary>
        /// Returns every row with its id copied into the JSON as Id. Rows whose data is null are
        /// left out.
        /// </summary>
        private static List<JObject> Rows(string table)
        {
            var rows = new List<JObject>();
            using (var c = new SqlConnection(Site.Db))
            {
                c.Open();
                using (var reader = new SqlCommand($"select id, data from {table}", c).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var o = reader.IsDBNull(1) ? null : Data(reader[1]);
                        if (o != null)
                        {
                            o["Id"] = reader.GetInt32(0);
                            rows.Add(o);
                        }
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Returns the amounts of the customer's credit rows in insertion order, one entry per row
        /// the import wrote.
        /// </summary>
        private static decimal[] Credits(int idCustomer)
        {
            var values = new List<decimal>();
            using (var c = new SqlConnection(Site.Db))
            {
                c.Open();
                var cmd = new SqlCommand("select Amount from credit where IdCustomer = @id order by id", c);
                cmd.Parameters.AddWithValue("@id", idCustomer);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        values.Add(reader.GetDecimal(0));
                    }
                }
            }
            return values.ToArray();
        }

        /// <summary>
        /// Serialises the object into the data column, then copies its Code into the code column,
        /// or a database null when it has none, so both hold the same code.
        /// </summary>
        private static int InsertProduct(object product)
        {
            var id = Site.Insert("products", JsonConvert.SerializeObject(product));
            Site.Scalar("update products set code = @c where id = @id", new SqlParameter("@c", (object)(string)JObject.FromObject(product)["Code"] ?? DBNull.Value), new SqlParameter("@id", id));
            return id;
        }

        /// <summary>
        /// Gives a ten-digit number: 514 followed by seven random digits, with no separators.
        /// </summary>
        private string Phone() => "514" + new Random().Next(1000000, 9999999);

        /// <summary>
        /// Reads the category's Type as the CategoryType enum so tests can compare it with Brand,
        /// Supplier or Category.
        /// </summary>
        private static CategoryType TypeOf(JObject category) => category["Type"].ToObject<CategoryType>();

        // 1. Credit balances

        private string ImportCredits(HttpClient client, string file) =>
            Submit(client, "/admin/onetime/ImportCreditNotes.aspx", new Dictionary<string, string> { ["txtSeparator"] = ";" }, "cmdImport", "FileUpload1", Encoding.Default.GetBytes(file));

        /// <summary>
        /// The known customer's phone is stored formatted, for example (514) 123-4567, while the
        /// file gives ten bare digits, so matching works on digits alone. The unknown phone's line
        /// creates a customer whose last name is the second word of the name column.
        /// </summary>
        [Fact]
        public void CreditBalancesAreImportedAndUnknownCustomersCreated()
        {
            var client = Site.SignedIn(Permission.OneTimeImportation);
            var phone = Phone();
            var id = Site.Insert("customer", JsonConvert.SerializeObject(new { FirstName = "Lise", LastName = "Roy-" + _tag, Phone = $"({phone.Substring(0, 3)}) {phone.Substring(3, 3)}-{phone.Substring(6)}" }));
            var unknown = Phone();

            var page = ImportCredits(client, $"Tel;Nom;Montant\n{phone};Lise Roy;12.50\n{unknown};Paul Nouveau-{_tag};7\n");
            Assert.Contains("2 notes de crédit importer pour un total de", page);
            Assert.Contains("Client non trouvé", page);
            // The 12.50 line gives exactly one credit row, and the customer's Credit field holds
            // the same amount.
            Assert.Equal(new[] { 12.50m }, Credits(id));
            Assert.Equal(12.50m, (decimal)Row("customer", id)["Credit"]);
            var created = Rows("customer").Single(c => (string)c["Phone"] == unknown);
            Assert.Equal("Nouveau-" + _tag, (string)created["LastName"]);
            Assert.Equal(new[] { 7m }, Credits((int)created["Id"]));
        }

        /// <summary>
        /// The cell number has a trailing space and is written in the file with a dot after the
        /// area code; the referrer line is prefixed R-. The referrer customer already holds 10, so
        /// a balance of 25 writes a row of 15, the difference. A zero balance for an unknown phone
        /// creates no customer.
        /// </summary>
        [Fact]
        public void CreditsMatchByDigitsOfCellOrReferrerAndWriteTheDifference()
        {
            var client = Site.SignedIn(Permission.OneTimeImportation);
            var cell = Phone();
            var referrer = new Random().Next(100000000, 999999999);
            var byCell = Site.Insert("customer", JsonConvert.SerializeObject(new { FirstName = "Cell", LastName = _tag, Cell = cell + " " }));
            var byReferrer = Site.Insert("customer", JsonConvert.SerializeObject(new { FirstName = "Ref", LastName = _tag, IdReferrer = referrer, Credit = 10m }));
            Site.Scalar("insert into credit (IdCustomer, Amount, [Date]) values (@id, 10, getdate())", new SqlParameter("@id", byReferrer));

            ImportCredits(client, $"Tel;Nom;Montant\n{cell.Substring(0, 3)}.{cell.Substring(3)};x;5\nR-{referrer};y;25\n{Phone()};Zero {_tag};0\n");
            Assert.Equal(new[] { 5m }, Credits(byCell));
            Assert.Equal(new[] { 10m, 15m }, Credits(byReferrer));
            Assert.Equal(25m, (decimal)Row("customer", byReferrer)["Credit"]);
            Assert.DoesNotContain(Rows("customer"), c => (string)c["LastName"] == _tag && (string)c["FirstName"] == "Zero");

            // The same balance again writes nothing.
            ImportCredits(client, $"Tel;Nom;Montant\n{referrer};y;25\n");
            // The rows are still 10 and 15: the balance is already 25, so the difference is 0 and
            // no row is added.
            Assert.Equal(2, Credits(byReferrer).Length);
        }

        // 2. GoDaddy shop: the product API's address is fixed (https://<id>.mysimplestore.com); Web.config's default proxy
        // sends it to the GoDaddy stand-in (stubs/GoDaddy on 8196), which serves the products and pictures handed to it.

        [Fact]
        public void GoDaddyShopPageGivesTheWebsiteIdThenItsProductsAndPicturesAreCopied()
        {
            // A local HttpListener plays the shop page the admin types in, and its script carries
            // the website id. The import uses that id to fetch the shop's products from the
            // product server, which is loaded here with two products and one picture.
            var client = Site.SignedIn(Permission.OneTimeImportation);
            var port = new Random().Next(20000, 30000);
            var requested = new List<string>();
            var shop = "shop" + _tag;
            var id = new Random().Next(100000000, 999999999);
            byte[] picture;
            // A 4 by 3 JPEG, so the copy's size can be checked exactly below.
            using (var bitmap = new Bitmap(4, 3))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                picture = stream.ToArray();
            }
            var product = new
            {
                id, slug = "tasse-" + _tag, name = "Mug " + _tag, description = "<p>\u00C2\u00A0Blue mug \u00C2\u00A0</p>",
                price = new { display = "$12.50", numeric = 12.50m, currency = "CAD" },
                assets = new[] { new { type = "image", zoom_image_url = $"https://{shop}.mysimplestore.com/images/{_tag}.jpg" }, new { type = "video", zoom_image_url = (string)null } },
            };
            // The second product has no description and no assets, so its copy must keep
            // DescriptionEn null.
            var plain = new { id = id + 1, slug = "plat-" + _tag, name = "Plate " + _tag, product.price, assets = new object[0] }; // no description
            using (var standIn = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8196") })
            {
                // Loads the server with the shop's two products under the shop's id, then puts the
                // picture at the address the first product's image asset names.
                Assert.True(standIn.PutAsync("/stand-in/shops/" + shop, new StringContent(JsonConvert.SerializeObject(new { products = new object[] { product, plain } }))).Result.IsSuccessStatusCode);
                Assert.True(standIn.PutAsync($"/stand-in/files/{shop}.mysimplestore.com/images/{_tag}.jpg", new ByteArrayContent(picture)).Result.IsSuccessStatusCode);
            }
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // The listener answers one request only. The check on requested then shows the
                // import read the shop page exactly once, at the path given.
                listener.BeginGetContext(ar =>
                {
                    var context = listener.EndGetContext(ar);
                    requested.Add(context.Request.Url.AbsolutePath);
                    var body = Encoding.UTF8.GetBytes("<html><script>window.ctx = {\"websiteId\":\"shop" + _tag + "\"};</script></html>");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }, null);

                var page = Submit(client, "/admin/onetime/ImportProductGoDaddy.aspx", new Dictionary<string, string> { ["txtUrl"] = $"http://127.0.0.1:{port}/boutique" }, "cmdImport");
                Assert.Equal(new[] { "/boutique" }, requested);
                Assert.Contains("#2 / 2", page);
            }
            // Copies are found by IdReference, which holds the shop's product id.
            var created = Rows("products").Single(p => (int?)p["IdReference"] == id);
            Assert.Null((string)Rows("products").Single(p => (int?)p["IdReference"] == id + 1)["DescriptionEn"]);
            Assert.Equal("Mug " + _tag, (string)created["TitleEn"]);
            Assert.Equal(12.50m, (decimal)created["Price"]);
            Assert.Equal("<p>Blue mug </p>", (string)created["DescriptionEn"]); // the mojibake "\u00C2\u00A0" dropped at both ends
            // Only the image asset becomes a picture; the video asset, which has no image address,
            // adds none.
            var pictureId = (int)created["Pictures"].Single();
            using (var image = Image.FromStream(new MemoryStream(Site.Client().GetByteArrayAsync($"/i/{pictureId}.jpg").Result)))
            {
                Assert.Equal(new Size(4, 3), image.Size);
            }
            using (var image = Image.FromStream(new MemoryStream(Site.Client().GetByteArrayAsync($"/i/{pictureId}.jpg?size=2").Result)))
            {
                // Asked for size 2, the 4 by 3 picture comes back 2 wide.
                Assert.Equal(2, image.Width); // the size a page asks for: neither side over it
            }
        }

        // 3. Supplier price list

        [Fact]
        public void SupplierPriceListCreatesAndUpdatesProductsByBarcode()
        {
            // The file is tab-separated with a header row. A Fournisseur: line and a Département:
            // line name the brand and department for the product lines after them. barcode1 is new
            // and gets created; barcode2 matches the existing product, which takes the list's
            // title, code and price.
            var client = Site.SignedIn(Permission.OneTimeImportation);
            var barcode1 = "77" + new Random().Next(10000000, 99999999);
            var barcode2 = "78" + new Random().Next(10000000, 99999999);
            var existing = InsertProduct(new { Code = "OLD" + _tag, BarCode = barcode2, TitleFr = "Ancien", Price = 1m, Inventories = new Dictionary<int, object> { [1] = new { QtyOrdered = 4m } } });
            var brand = "Marque" + _tag;
            var file = "Code barre\tCode\tNom\tInventaire\tCout\tPrix\n" +
                       $"Fournisseur:\t{brand}\t\t\t\t\n" +
                       $"Département:\tRayon {_tag}\t\t\t\t\n" +
                       $"{barcode1}\tN{_tag}\t{brand} Savon doux\t3\t$2.50\t$4.99\n" +
                       $"{barcode2}\tE{_tag}\tShampoing\t0\t$1.10\t$3.00\n";
            string Import(Dictionary<string, string> options) => Submit(client, "/admin/onetime/ImportProductWithSupplier.aspx", options, "cmdImport", "file", Encoding.UTF8.GetBytes(file));
            var page = Import(new Dictionary<string, string> { ["chkUtf8"] = "on" });
            // The page lists each created line as its barcode followed by its full name.
            Assert.Contains($"{barcode1} {brand} Savon doux", page);

            var categories = Rows("category");
            var brandRow = categories.Single(c => string.Equals((string)c["TitleFr"], brand, StringComparison.OrdinalIgnoreCase));
            Assert.Equal(CategoryType.Brand, TypeOf(brandRow));
            // The department is found by the tag that ends its title and by its Category type,
            // which tells it apart from the brand.
            var department = categories.Single(c => ((string)c["TitleFr"])?.EndsWith(_tag, StringComparison.OrdinalIgnoreCase) == true && TypeOf(c) == CategoryType.Category);

            var created = Rows("products").Single(p => (string)p["BarCode"] == barcode1);
            // The brand name at the start of the list's product name is dropped from the title.
            Assert.Equal("Savon doux", (string)created["TitleFr"]);
            Assert.Equal("N" + _tag, (string)created["Code"]);
            Assert.Equal(4.99m, (decimal)created["Price"]);
            Assert.Equal(2.50m, (decimal)created["CostMaterial"]);
            Assert.Equal((int)brandRow["Id"], (int)created["IdCategoryBrand"]);
            Assert.Equal((int)department["Id"], (int)created["IdCategoryDefault"]);

            var updated = Row("products", existing);
            Assert.Equal("Shampoing", (string)updated["TitleFr"]);
            Assert.Equal("E" + _tag, (string)updated["Code"]);
            Assert.Equal(3m, (decimal)updated["Price"]);

            // The same list in inventory mode (no other field changes): stocks become the list's, nothing stays on order. The job deletes
            // every order and numbers them from 1 again: the counters are put back past the ids other rows name.
            var counters = new[] { "[Order]", "OrderLine" }.ToDictionary(t => t, t => Site.Scalar($"insert into {t} (data) values (null); select SCOPE_IDENTITY()"));
            Import(new Dictionary<string, string> { ["chkUtf8"] = "on", ["chkInventory"] = "on" });
            foreach (var counter in counters)
            {
                Site.Scalar($"DBCC CHECKIDENT ('{counter.Key}', RESEED, {counter.Value})");
            }
            // barcode1's list quantity of 3 becomes its only stock figure.
            Assert.Equal(new[] { 3m }, Row("products", (int)created["Id"]).SelectTokens("Inventories.*.Qty").Select(t => (decimal)t));
            // The existing product's 4 on order is back to 0.
            Assert.DoesNotContain(Row("products", existing).SelectTokens("Inventories.*.QtyOrdered"), t => (decimal)t != 0);
        }

        // 4. Best suppliers report

        // Without a byte-order mark, in the machine's usual encoding.
        private string ImportBest(HttpClient client, string report, bool bom = true) =>
            Submit(client, "/admin/onetime/ImportSupplierBest.aspx", new Dictionary<string, string>(), "cmdImport", "FileUpload1", bom ? Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(report)).ToArray() : Encoding.Default.GetBytes(report));

        /// <summary>
        /// One supplier block: the code and name on the first line, then tab-led lines for the
        /// street, the region, an ignored line, and labelled phone, fax, e-mail and contact lines.
        /// </summary>
        private static string Block(string code, string name, string region) =>
            $"{code}\t{name}\n\t12 rue Principale\n\t{region}\n\tligne ignorée\n\tTéléphone: 819-555-1111\n\tTélécopieur: 819-555-2222\n\tE-Mail: achats@example.com\n\tContact: Jean Tremblay\n";

        /// <summary>
        /// The report has no byte-order mark and is in the machine's default encoding, yet the
        /// accented name must come through intact. Text after a tab on the region line goes to
        /// Notes.
        /// </summary>
        [Fact]
        public void BestReportBlocksBecomeSuppliers()
        {
            var client = Site.SignedIn(Permission.OneTimeImportation);
            var report = "Best\nListe des fournisseurs\n\nPage 1\nNo Fournisseur\tNom\n" + Block("B1" + _tag, "Épicerie " + _tag, "Sherbrooke QC\tNo Client: 4455");
            var page = ImportBest(client, report, bom: false);
            Assert.Contains("Importé 1 fournisseurs", page);

            var supplier = Rows("category").Single(c => (string)c["Ref"] == "B1" + _tag);
            Assert.Equal(CategoryType.Supplier, TypeOf(supplier));
            Assert.Equal("Épicerie " + _tag, (string)supplier["TitleFr"]);
            Assert.Equal("12 rue Principale", (string)supplier["Address1"]);
            Assert.Equal("Sherbrooke QC", (string)supplier["Province"]);
            Assert.Equal("No Client: 4455", (string)supplier["Notes"]);
            Assert.Equal("819-555-1111", (string)supplier["Phone"]);
            Assert.Equal("819-555-2222", (string)supplier["Fax"]);
            Assert.Equal("achats@example.com", (string)supplier["Email"]);
            Assert.Equal("Jean Tremblay", (string)supplier["Name"]);
        }

        /// <summary>
        /// The first four lines are headers. A tab-led line before a block and an empty tab line
        /// between blocks are skipped. Codes match without regard to case, so b2 updates the B2
        /// supplier instead of adding a third one.
        /// </summary>
        [Fact]
        public void BestReportSkipsHeadersAndTabLinesAndUpdatesAKnownCode()
        {
            var client = Site.SignedIn(Permission.OneTimeImportation);
            ImportBest(client, "1\n2\n3\n4\n" + Block("B2" + _tag, "Avant", "QC"));
            var report = "1\n2\n3\n4\n\tsuite de page\n" + Block("b2" + _tag, "Après " + _tag, "ON") + "\t\n" + Block("B3" + _tag, "Autre", "NB");
            Assert.Contains("Importé 2 fournisseurs", ImportBest(client, report));

            var suppliers = Rows("category").Where(c => ((string)c["Ref"])?.EndsWith(_tag, StringComparison.OrdinalIgnoreCase) == true).ToList();
            Assert.Equal(2, suppliers.Count);
            var updated = suppliers.Single(c => (string)c["Ref"] == "B2" + _tag);
            Assert.Equal("Après " + _tag, (string)updated["TitleFr"]);
            Assert.Equal("ON", (string)updated["Province"]);
        }

        // 5. Title replace

        [Fact]
        public void TextIsReplacedAsWrittenInTheTickedLanguageOnly()
        {
            var client = Site.SignedIn(Permission.OneTimeImportation);
            var id = InsertProduct(new { Code = "T" + _tag, TitleFr = $"Pomme {_tag} (1.5 kg) rouge", TitleEn = $"Apple {_tag} (1.5 kg) red", Price = 1m });
            var other = InsertProduct(new { Code = "U" + _tag, TitleFr = "Poire", Price = 1m });
            string Replace(string from, string by, string language) =>
                Submit(client, "/admin/onetime/RemplacerTitreProduit.aspx", new Dictionary<string, string> { ["txtReplaceFrom"] = from, ["txtReplaceBy"] = by, [language] = "on" }, "cmdReplace");

            Assert.Contains("Remplacement effectué sur 1 produits", Replace($"{_tag} (1.5 kg)", "bio", "chkFr"));
            Assert.Equal("Pomme bio rouge", (string)Row("products", id)["TitleFr"]);
            Assert.Equal($"Apple {_tag} (1.5 kg) red", (string)Row("products", id)["TitleEn"]);
            // The French title no longer holds the tag, so only the English one is changed, and
            // the count is again 1.
            Assert.Contains("Remplacement effectué sur 1 produits", Replace($"{_tag} (1.5", "organic (1,5", "chkEn"));
            Assert.Equal("Apple organic (1,5 kg) red", (string)Row("products", id)["TitleEn"]);
            Assert.Equal("Poire", (string)Row("products", other)["TitleFr"]);
        }

        // 6. Suppliers to brands

        [Fact]
        public void EverySupplierBecomesABrand()
        {
            var client = Site.SignedIn(Permission.OneTimeImportation);
            // The category is stored as a Supplier; the endpoint returns the categories it
            // changed, and this one comes back as a Brand.
            var id = Site.Insert("category", JsonConvert.SerializeObject(new { TitleFr = "Fournisseur " + _tag, Type = CategoryType.Supplier, IdParent = 1, Active = true }));

            var answer = client.GetStringAsync("/admin/api/onetime/supplier-to-brand").Result;
            Assert.Contains(JArray.Parse(answer), c => (int)c["Id"] == id);
            Assert.Equal(CategoryType.Brand, TypeOf(Row("category", id)));
        }

        // 7. Bulk groups lose the barcode of their non-reference product

        private List<string> RemoveBarcodes(HttpClient client) =>
            JArray.Parse(client.GetStringAsync("/api/remove-barcode-from-volume").Result).Select(t => (string)t).ToList();

        /// <summary>
        /// Within a group sharing GroupByKey, the product whose ReInventoryIdProduct points at the
        /// reference loses its barcode, and SAC is added to its code. The reference keeps its
        /// barcode, and a second call finds nothing left to change.
        /// </summary>
        [Fact]
        public void BulkGroupsLoseTheBarcodeOfTheirPackedProduct()
        {
            var client = Site.SignedIn(Permission.OneTimeImportation);
            var group = "Noix " + _tag;
            var reference = InsertProduct(new { Code = "R" + _tag, BarCode = "11" + _tag, TitleFr = group + " vrac", Volume = 1m, GroupByKey = group });
            var bag = InsertProduct(new { Code = "P" + _tag, BarCode = "22" + _tag, TitleFr = group + " sac", Volume = 0.5m, GroupByKey = group, ReInventoryIdProduct = reference });

            Assert.Contains(group + " sac", RemoveBarcodes(client));
            Assert.Null((string)Row("products", bag)["BarCode"]);
            Assert.Equal("P" + _tag + "SAC", (string)Row("products", bag)["Code"]);
            Assert.Equal("11" + _tag, (string)Row("products", reference)["BarCode"]);
            Assert.DoesNotContain(group + " sac", RemoveBarcodes(client));
        }

        /// <summary>
        /// Groups left alone are a group where one product has no volume, a group of one product,
        /// and a group where no product names a reference. In the Café group, the packed product's
        /// code, which is just SAC, ends up null.
        /// </summary>
        [Fact]
        public void OnlyGroupsOfSeveralProductsAllWithAVolumeAreChanged()
        {
            var client = Site.SignedIn(Permission.OneTimeImportation);
            var mixed = "Riz " + _tag;
            var reference = InsertProduct(new { Code = "R" + _tag, TitleFr = mixed + " vrac", Volume = 1m, GroupByKey = mixed });
            var noVolume = InsertProduct(new { Code = "N" + _tag, BarCode = "33" + _tag, TitleFr = mixed + " boîte", GroupByKey = mixed, ReInventoryIdProduct = reference });
            var alone = "Thé " + _tag;
            var single = InsertProduct(new { Code = "S" + _tag, BarCode = "44" + _tag, TitleFr = alone, Volume = 2m, GroupByKey = alone, ReInventoryIdProduct = reference });
            var sac = "Café " + _tag;
            var sacReference = InsertProduct(new { TitleFr = sac + " vrac", Volume = 1m, GroupByKey = sac });
            var sacOnly = InsertProduct(new { Code = "SAC", TitleFr = sac + " sac", Volume = 1m, GroupByKey = sac, ReInventoryIdProduct = sacReference });
            var references = "Orge " + _tag; // every product a bulk reference: none to change
            var orge = InsertProduct(new { Code = "O" + _tag, BarCode = "55" + _tag, TitleFr = references + " vrac", Volume = 1m, GroupByKey = references });
            InsertProduct(new { TitleFr = references + " fin", Volume = 2m, GroupByKey = references });

            var changed = RemoveBarcodes(client);
            Assert.Equal("33" + _tag, (string)Row("products", noVolume)["BarCode"]);
            Assert.Equal("44" + _tag, (string)Row("products", single)["BarCode"]);
            Assert.Equal("55" + _tag, (string)Row("products", orge)["BarCode"]);
            Assert.Contains(sac + " sac", changed);
            Assert.Null((string)Row("products", sacOnly)["Code"]);
        }

        // 8. Products from another install

        private static void ShowJsonImport(HttpClient client, object products)
        {
            var file = System.IO.Path.Combine(Site.Root, "src", "App_Data", "product.json");
            System.IO.File.WriteAllText(file, JsonConvert.SerializeObject(products));
            try
            {
                var response = client.GetAsync("/admin/onetime/ImportProductFromOblelorViaJson.aspx").Result;
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        /// <summary>
        /// IdRef becomes IdReference, Cost becomes CostMaterial and PicturesSecondary becomes
        /// Pictures. CategoryStr "Cuisine - Tasses" becomes a two-level chain under category 1,
        /// with the product in the leaf, and Brand becomes a brand category. An IdRef already
        /// present updates that product, and a product whose PictureId is 0 is not imported.
        /// </summary>
        [Fact]
        public void ProductsFromAnotherInstallAreCreatedWithTheirCategoriesAndUpdated()
        {
            var client = Site.SignedIn(Permission.OneTimeImportation);
            var random = new Random();
            int idNew = random.Next(100000000, 199999999), idOld = random.Next(200000000, 299999999), idNoPicture = random.Next(300000000, 399999999);
            var old = InsertProduct(new { Code = "J" + _tag, TitleFr = "Existant " + _tag, IdReference = idOld, DescriptionFr = "ancienne", PictureId = 3 });
            var products = new object[]
            {
                new { IdRef = idNew, TitleFr = "Tasse " + _tag, DescriptionFr = "En grès", CategoryStr = $"Cuisine{_tag} - Tasses{_tag}", Brand = "Potier" + _tag, Price = 18.5m, Cost = 7m, PictureId = 5, PicturesSecondary = new[] { 6 }, Attributes = new Dictionary<string, string> { ["Couleur" + _tag] = "Bleu" } },
                new { IdRef = idOld, TitleFr = "Existant " + _tag, DescriptionFr = "nouvelle", PictureId = 8 },
                new { IdRef = idNoPicture, TitleFr = "Sans photo " + _tag, PictureId = 0 },
            };
            ShowJsonImport(client, products);

            var all = Rows("products");
            var created = all.Single(p => (int?)p["IdReference"] == idNew);
            Assert.Equal("Tasse " + _tag, (string)created["TitleFr"]);
            Assert.Equal(18.5m, (decimal)created["Price"]);
            Assert.Equal(7m, (decimal)created["CostMaterial"]);
            Assert.Equal(5, (int)created["PictureId"]);
            Assert.Equal(new[] { 6 }, created["Pictures"].ToObject<int[]>());
            Assert.DoesNotContain(all, p => (int?)p["IdReference"] == idNoPicture);

            var categories = Rows("category");
            JObject Named(string title) => categories.Single(c => string.Equals((string)c["TitleFr"], title, StringComparison.OrdinalIgnoreCase));
            Assert.Equal(CategoryType.Brand, TypeOf(Named("Potier" + _tag)));
            Assert.Equal((int)Named("Potier" + _tag)["Id"], (int)created["IdCategoryBrand"]);
            var leaf = Named("Tasses" + _tag);
            Assert.Equal((int)leaf["Id"], (int)created["IdCategoryDefault"]);
            Assert.Equal((int)Named("Cuisine" + _tag)["Id"], (int)leaf["IdParent"]);
            Assert.Equal(1, (int)Named("Cuisine" + _tag)["IdParent"]);

            var attribut = Rows("attributs").Single(a => string.Equals((string)a["NameFr"], "Couleur" + _tag, StringComparison.OrdinalIgnoreCase));
            var value = attribut["Values"].Single(v => (string)v["TitleFr"] == "Bleu");
            // AttributeValues is keyed by the attribute's id and lists the ids of the chosen
            // values.
            Assert.Equal(new[] { (int)value["Id"] }, created["AttributeValues"][(string)attribut["Id"]].ToObject<int[]>());

            var updated = Row("products", old);
            Assert.Equal("nouvelle", (string)updated["DescriptionFr"]);
            Assert.Equal(8, (int)updated["PictureId"]);

            // Shown again: nothing doubles.
            ShowJsonImport(client, products);
            // Products match on IdReference and categories on their titles without regard to case,
            // so the second run adds no rows.
            Assert.Single(Rows("products"), p => (int?)p["IdReference"] == idNew);
            Assert.Single(Rows("category"), c => string.Equals((string)c["TitleFr"], "Tasses" + _tag, StringComparison.OrdinalIgnoreCase));
        }
    }
}
