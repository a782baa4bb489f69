/*
 * Tests of the admin import wizards, driven as a browser would: fetch the page, post its form with
 * a file, post the mapped form with the import options, then post the restart button. Submit
 * rebuilds a WebForms post from the page's HTML (hidden fields, each list's selected option,
 * fields found by id suffix), and Import chains the posts so each returned page is the next step's
 * form. Results are read back from the database, whose data columns hold UTF-8 JSON that Data and
 * Rows turn into JObject. A random tag in every code, title and email keeps each test's rows apart
 * from earlier runs and from other tests.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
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
    /// <summary>The import wizards of the admin: products, customers, categories and gift-card balances, from files the tests make.</summary>
    public class ImportTests
    {
        /// <summary>
        /// Six hex characters of a new GUID, new for each test since xUnit creates one instance per
        /// test.
        /// </summary>
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>
        /// Bytes of the image written under the name the Image column gives.
        /// </summary>
        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        /// <summary>
        /// Reads one attribute from a tag, HTML-decoded, or null when absent; the leading \s keeps
        /// name from matching inside another attribute such as data-name.
        /// </summary>
        private static string Attribute(string tag, string name)
        {
            var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        /// <summary>
        /// Posts the form of the page as a browser does (multipart when a file is sent): its hidden
        /// fields, the choice of each list, the fields given by ID (a check box by "on"), the button clicked.
        /// </summary>
        internal static string Submit(HttpClient client, string path, string html, Dictionary<string, string> fieldsById, string buttonId, string fileId = null, byte[] file = null)
        {
            // Names of every input, select and textarea, in page order.
            var names = Regex.Matches(html, "<(input|select|textarea)[^>]*>").Cast<Match>().Select(m => Attribute(m.Value, "name")).Where(n => n != null).ToList();
            // Finds a control by id: WebForms gives nested controls $-separated names, e.g.
            // ctl00$Main$txtDelimiter ends with $txtDelimiter. The first match wins, and First
            // throws when none matches.
            string NameOf(string id) => names.First(n => n == id || n.EndsWith("$" + id));
            // Hidden inputs carry the page state the form posts back; one without a value is sent
            // empty, and two with the same name make ToDictionary throw.
            var values = Regex.Matches(html, "<input[^>]*>").Cast<Match>().Where(m => Attribute(m.Value, "type") == "hidden")
                .ToDictionary(m => Attribute(m.Value, "name"), m => Attribute(m.Value, "value") ?? "");
            // Each list sends its selected option, or its first when none is marked, as a browser
            // does.
            foreach (Match select in Regex.Matches(html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                var options = Regex.Matches(select.Groups[2].Value, "<option[^>]*>").Cast<Match>().Select(m => m.Value).ToList();
                // A list with no options sends nothing.
                if (options.Count > 0)
                {
                    values[HttpUtility.HtmlDecode(select.Groups[1].Value)] = Attribute(options.FirstOrDefault(o => o.Contains("selected=")) ?? options[0], "value");
                }
            }
            foreach (var field in fieldsById)
            {
                // Given fields override the page's values; a check box is sent as on, and one left
                // out stays unchecked.
                values[NameOf(field.Key)] = field.Value;
            }
            // The clicked button's name tells the page which handler to run; only its presence
            // matters.
            values[NameOf(buttonId)] = "ok";
            HttpContent content;
            // Without a file the form is url-encoded; with one it is multipart, the file in its
            // own part named after the file control, with file name import.csv.
            if (file == null)
            {
                content = new FormUrlEncodedContent(values);
            }
            else
            {
                var multipart = new MultipartFormDataContent();
                foreach (var value in values)
                {
                    multipart.Add(new StringContent(value.Value), value.Key);
                }
                multipart.Add(new ByteArrayContent(file), NameOf(fileId), "import.csv");
                content = multipart;
            }
            var response = client.PostAsync(path, content).Result;
            // Every step must answer 200; errors the wizard reports come back inside the page
            // text.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return Site.Text(response);
        }

        /// <summary>Uploads the file to the wizard (in the matrix mode given), then imports it with the options; returns the page the import shows.</summary>
        private static string Import(HttpClient client, string path, string file, Encoding encoding, Dictionary<string, string> options, Action<string> onMapped = null, string matrix = null)
        {
            // Step 1: load the wizard's empty form.
            var html = client.GetStringAsync(path).Result;
            var upload = encoding.GetBytes(file);
            // The tests' files use ; as the delimiter.
            var fields = new Dictionary<string, string> { ["txtDelimiter"] = ";" };
            if (matrix != null)
            {
                // The matrix check box chosen, e.g. chkMatrixAcomba, goes with the upload.
                fields[matrix] = "on";
            }
            // Step 2: upload; the returned page holds the column mapping and options, and onMapped
            // can read it or add rows before the import runs.
            var mapped = Submit(client, path, html, fields, "cmdUpload", "file", upload);
            onMapped?.Invoke(mapped);
            // Step 3: import with the options, posting the mapped page's form.
            var result = Submit(client, path, mapped, options, "cmdImport");
            // Step 4: restart the wizard; the result page was kept from the previous post.
            Submit(client, path, result, new Dictionary<string, string>(), "cmdRestart");
            // The restart deletes the upload's temporary copy (the site shares this machine's temporary folder).
            Assert.DoesNotContain(Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp"), f => File.ReadAllBytes(f).SequenceEqual(upload));
            return result;
        }

        /// <summary>
        /// Builds the options with every given check box checked.
        /// </summary>
        private static Dictionary<string, string> On(params string[] ids) => ids.ToDictionary(id => id, id => "on");

        /// <summary>
        /// Data columns hold UTF-8 JSON bytes; any other value, such as DBNull, gives null.
        /// </summary>
        internal static JObject Data(object bytes) => bytes is byte[] data ? JObject.Parse(Encoding.UTF8.GetString(data)) : null;

        private static JObject Product(string code) => Data(Site.Scalar("select data from products where code = @c", new SqlParameter("@c", code)));

        /// <summary>
        /// Every row of a table with its parsed data and its id added as Id; rows with no data are
        /// skipped. The table name goes into the SQL as written, hence [Order] in brackets.
        /// </summary>
        internal static List<JObject> Rows(string table)
        {
            var rows = new List<JObject>();
            using (var c = new SqlConnection(Site.Db))
            {
                c.Open();
                using (var reader = new SqlCommand($"select id, data from {table}", c).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var o = Data(reader[1]);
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
        /// Single: exactly one category may carry the title, which the tag makes unique.
        /// </summary>
        private static JObject Category(string titleFr) => Rows("category").Single(c => (string)c["TitleFr"] == titleFr);

        /// <summary>Saves the product as the site does: its data, and its code in its column.</summary>
        private static int InsertProduct(object product)
        {
            var id = Site.Insert("products", JsonConvert.SerializeObject(product));
            // The code column is written separately, so lookups by code find the product.
            Site.Scalar("update products set code = @c where id = @id", new SqlParameter("@c", (string)JObject.FromObject(product)["Code"]), new SqlParameter("@id", id));
            return id;
        }

        [Fact]
        public void ProductsAreImportedUpdatedAndShownInTheShop()
        {
            var client = Site.SignedIn(Permission.CategoryEdit);
            // A file with no code, barcode or id column is refused.
            var missing = Import(client, "/admin/ImportProduct.aspx", $"Titre;Prix\nRien {_tag};3\n", Encoding.UTF8, On("chkIfNotFoundImport"));
            Assert.Contains("Doit contenir une colonne code ou barcode ou id", missing);

            // Images are read from App_Data/ImportImages under the site root; the file written
            // here is deleted in finally.
            var folder = Path.Combine(Site.Root, "src", "App_Data", "ImportImages");
            Directory.CreateDirectory(folder);
            var image = Path.Combine(folder, "photo-" + _tag + ".png");
            File.WriteAllBytes(image, Png);
            try
            {
                // Row A has a barcode, cost, tax 0, a category with a subcategory in parentheses,
                // brand, supplier, quantity and image; row B has tax F and no barcode or supplier.
                var file = "Code;UPC;Titre;Prix;Cout;Taxe;Categorie(s);Marque;Fournisseur;Qty;Image\n"
                    + $"A{_tag};0{_tag}00011;Chandail {_tag};29.99;12.50;0;Vêtements {_tag}(Chandails {_tag});Marque {_tag};Fournisseur {_tag};7;photo-{_tag}.png\n"
                    + $"B{_tag};;Tuque {_tag};15;5;F;Vêtements {_tag};Marque {_tag};;3;\n";
                var page = Import(client, "/admin/ImportProduct.aspx", file, Encoding.UTF8, On("chkIfNotFoundImport"));
                Assert.Contains("2 nouveaux produits", page);

                var sweater = Product("A" + _tag);
                Assert.Equal(29.99m, (decimal)sweater["Price"]);
                Assert.Equal(12.50m, (decimal)sweater["CostMaterial"]);
                // Tax 0 is stored as Z.
                Assert.Equal("Z", (string)sweater["TaxCode"]);
                Assert.Equal("0" + _tag + "00011", (string)sweater["BarCode"]);
                // The imported quantity is the sum over all inventories: 7.
                Assert.Equal(7m, sweater["Inventories"].Children<JProperty>().Sum(i => (decimal)i.Value["Qty"]));
                Assert.NotEqual(0, (int)sweater["PictureId"]);
                var clothes = Category("Vêtements " + _tag);
                var sweaters = Category("Chandails " + _tag);
                // The category in parentheses becomes a child of the one before it, and the
                // product is put in the child.
                Assert.Equal((int)clothes["Id"], (int)sweaters["IdParent"]);
                Assert.Contains((int)sweaters["Id"], sweater["IdCategories"].Values<int>());
                // The brand is a category too, and the supplier is linked to the brand through
                // IdDistributors.
                var brand = Category("Marque " + _tag);
                Assert.Equal((int)brand["Id"], (int)sweater["IdCategoryBrand"]);
                Assert.Equal((int)Category("Fournisseur " + _tag)["Id"], brand["IdDistributors"].Values<int>().Single());

                var id = (int)Site.Scalar("select id from products where code = @c", new SqlParameter("@c", "A" + _tag));
                // The shop's product page lives at /fr/p/{id}/ followed by the title's UriKey.
                var shop = Site.Get($"/fr/p/{id}/{Pos.Shared.Product.UriKey("Chandail " + _tag)}");
                Assert.Equal(HttpStatusCode.OK, shop.StatusCode);
                Assert.Contains("Chandail " + _tag, Site.Text(shop));

                // Update only: A's price goes from 29.99 to 31 and counts as updated, while the
                // page counts one row as ignored.
                var again = Import(client, "/admin/ImportProduct.aspx", $"Code;Titre;Prix;Categorie(s)\nA{_tag};Chandail {_tag};31;Vêtements {_tag}(Chandails {_tag})\nB{_tag};Tuque {_tag};15;Vêtements {_tag}\n", Encoding.UTF8, On("chkUpdateExisting"));
                Assert.Contains("1 produits mis à jour", again);
                Assert.Contains("1 information non-importé / ignoré", again);
                Assert.Equal(31m, (decimal)Product("A" + _tag)["Price"]);
            }
            finally
            {
                File.Delete(image);
            }
        }

        [Fact]
        public void GoodsReceptionAddsOneReceptionPerDate()
        {
            var client = Site.SignedIn(Permission.CategoryEdit);
            // Creates the two products the reception rows refer to.
            Import(client, "/admin/ImportProduct.aspx", $"Code;Titre;Prix\nR{_tag};Riz {_tag};4\nP{_tag};Pâtes {_tag};3\n", Encoding.UTF8, On("chkIfNotFoundImport"));

            // The reception goes to the newest point of sale of the store chosen (the first one offered).
            var idPos = 0;
            // R appears twice on one date, P on another date and X is unknown: two receptions are
            // expected, one per date.
            var page = Import(client, "/admin/ImportProduct.aspx", $"Code;Date\nR{_tag};3/2/2024\nR{_tag};3/2/2024\nP{_tag};4/2/2024\nX{_tag};4/2/2024\n", Encoding.UTF8, On("chkImportInventory"), mapped =>
            {
                // The pos row is inserted during the mapped step, before the import runs, for the
                // first store the lstStore list offers.
                var store = Regex.Match(mapped, "<select[^>]*lstStore[^>]*>\\s*<option[^>]*value=\"(\\d+)\"");
                idPos = Site.Insert("pos", JsonConvert.SerializeObject(new { IdStore = store.Success ? int.Parse(store.Groups[1].Value) : 0 }));
            });
            Assert.Contains("Importer réception de marchandise", page);
            // Receptions are found by this test's pos id.
            var receptions = Rows("[Order]").Where(o => (int?)o["IdPOS"] == idPos).ToList();
            Assert.Equal(2, receptions.Count);
            Assert.All(receptions, r => Assert.Equal((int)TransactionType.ReceptionMdse, (int)r["Type"]));
            var rice = Product("R" + _tag);
            // The two R rows sum to -2 in OrderLine: each row counts one unit, stored with a
            // negative sign.
            Assert.Equal(-2m, Convert.ToDecimal(Site.Scalar("select sum(Qty) from OrderLine where idProduct = @p and idOrder in (select id from [Order] where idPos = @pos)",
                new SqlParameter("@p", (int)Site.Scalar("select id from products where code = @c", new SqlParameter("@c", "R" + _tag))), new SqlParameter("@pos", idPos))));
            Assert.NotNull(rice);
        }

        [Fact]
        public void CustomersAreImportedMatchedByEmailThenPhone()
        {
            var client = Site.SignedIn(Permission.CustomerManagementEdit);
            // A random phone number, so the match by phone finds only this test's customer.
            var phone = "819" + new Random().Next(1000000, 9999999);
            var known = Site.Insert("customer", JsonConvert.SerializeObject(new { FirstName = "Luc", LastName = "Côté " + _tag, Phone = phone }));
            var email = $"jean-{_tag}@example.com";
            // Row 1 is new and has an email; row 2 matches the known customer by the phone written
            // with dashes; row 3 has neither email nor phone.
            var file = "Courriel;Prénom;Nom;Téléphone;Ville;Points;Groupe;Compagnie\n"
                + $"{email};JEAN;TREMBLAY;;Laval, QC H7A 1A1;12.3;VIP {_tag};\n"
                + $";Luc;Côté {_tag};{phone.Substring(0, 3)}-{phone.Substring(3, 3)}-{phone.Substring(6)};;;;Côté inc.\n"
                + $";Sans;Moyen {_tag};;;;;\n";
            var page = Import(client, "/admin/ImportCustomer.aspx", file, Encoding.UTF8,
                new Dictionary<string, string> { ["txtPointConversionFactor"] = "2", ["chkUpdateIfExisting"] = "on" });
            Assert.Contains("Importer 1 nouveaux clients. 1 déjà existant", page);

            var jean = Data(Site.Scalar("select data from customer where Email = @e", new SqlParameter("@e", email)));
            // Names written in capitals are stored with only the first letter in capitals.
            Assert.Equal("Jean", (string)jean["FirstName"]);
            Assert.Equal("Tremblay", (string)jean["LastName"]);
            // The city field is split: the town before the comma, and the postal code from its
            // end.
            Assert.Equal("Laval", (string)jean["City"]);
            Assert.Equal("H7A 1A1", (string)jean["PostalCode"]);
            Assert.Equal(25, (int)jean["Points"]);
            // The group is created from its name and the customer added to it.
            var group = Rows("groups").Single(g => (string)g["Name"] == "VIP " + _tag);
            Assert.Contains((int)group["Id"], jean["IdGroups"].Values<int>());
            // The customer matched by phone is updated with its row's company.
            Assert.Equal("Côté inc.", (string)Data(Site.Scalar("select data from customer where id = @id", new SqlParameter("@id", known)))["Company"]);
            // A row with neither email nor phone is not imported.
            Assert.DoesNotContain(Rows("customer"), c => (string)c["LastName"] == "Moyen " + _tag);
        }

        [Fact]
        public void CategoriesSuppliersAndBrandsAreImportedUnderTheirParent()
        {
            var client = Site.SignedIn(Permission.WebsiteManageAll);
            // The file is encoded in Windows-1252, so accented letters are read in that code page;
            // a file without a title column is refused.
            var missing = Import(client, "/admin/ImportCategory.aspx", $"SUPPL ID;Ville\nX{_tag};Laval\n", Encoding.GetEncoding(1252), On("chkImportNew"));
            Assert.Contains("Doit contenir une colonne avec le Titre", missing);

            // An upper-case tag, so the case change shows on the whole title.
            var tag = _tag.ToUpperInvariant();
            var file = "SUPPL ID;SUPPL NAME;ParentCat;Adresse;CDVILLE;Pays;Telephone;Courriel\n"
                + $"M2.2-{tag};ÉPICERIE FINE {tag};Grossistes {_tag};12 RUE PRINCIPALE;QUÉBEC;Canada;418-555-1212;INFO@EXAMPLE.COM\n";
            var page = Import(client, "/admin/ImportCategory.aspx", file, Encoding.GetEncoding(1252),
                new Dictionary<string, string> { ["lstCategoryType"] = ((int)CategoryType.Supplier).ToString(), ["chkImportNew"] = "on" });
            Assert.Contains("Importer 1 nouvelle catégories. 0 existantes", page);
            // The upper-case name is stored with only its first letter in capitals.
            var supplier = Category("Épicerie fine " + _tag);
            Assert.Equal((int)CategoryType.Supplier, (int)supplier["Type"]);
            // The reference is lowered and stripped of the dot and dash: M2.2-TAG becomes m22tag.
            Assert.Equal("m22" + _tag, (string)supplier["Ref"]);
            Assert.Equal("info@example.com", (string)supplier["Email"]);
            // Address and city are joined with line breaks, each changed in case like the title;
            // \r is removed so the comparison is on \n only.
            Assert.Equal("12 Rue principale\nQuébec\n", ((string)supplier["Address"]).Replace("\r", ""));
            var parent = Category("Grossistes " + _tag);
            Assert.Equal((int)parent["Id"], (int)supplier["IdParent"]);
            // The parent named in ParentCat is created under a category titled Importé.
            Assert.Equal("Importé", (string)Rows("category").Single(c => (int)c["Id"] == (int)parent["IdParent"])["TitleFr"]);

            // m 22 {tag}, spaces removed, matches the stored reference m22{tag}; with only
            // existing categories updated, the title is replaced.
            var again = Import(client, "/admin/ImportCategory.aspx", $"SUPPL ID;SUPPL NAME\nm 22 {_tag};Épicerie {_tag}\n", Encoding.GetEncoding(1252),
                new Dictionary<string, string> { ["lstCategoryType"] = ((int)CategoryType.Supplier).ToString(), ["chkImportExisting"] = "on" });
            Assert.Contains("Importer 0 nouvelle catégories. 1 existantes", again);
            Assert.Equal("Épicerie " + _tag, (string)Rows("category").Single(c => (int)c["Id"] == (int)supplier["Id"])["TitleFr"]);
        }

        /// <summary>
        /// The gift-card page imports in one post: the file and the options go with the import
        /// button.
        /// </summary>
        private string GiftImport(HttpClient client, string file, params string[] options)
        {
            var html = client.GetStringAsync("/admin/ImportGiftCard.aspx").Result;
            return Submit(client, "/admin/ImportGiftCard.aspx", html, On(options), "cmdImport", "FileUpload1", Encoding.UTF8.GetBytes(file));
        }

        /// <summary>
        /// The balance is the sum of the card's gift rows, 0 when it has none.
        /// </summary>
        private static decimal GiftBalance(string number) => Convert.ToDecimal(Site.Scalar("select isnull(sum(amount), 0) from gift where number = @n", new SqlParameter("@n", number)));

        /// <summary>
        /// Two random 8-digit numbers side by side make a 16-digit card number.
        /// </summary>
        private static string NewCardNumber() => new Random().Next(10000000, 99999999) + "" + new Random().Next(10000000, 99999999);

        [Fact]
        public void GiftCardBalancesAreImported()
        {
            var client = Site.SignedIn(Permission.WebsiteManageAll);
            var html = client.GetStringAsync("/admin/ImportGiftCard.aspx").Result;
            // Posting with no file shows an error in the page instead of failing.
            Assert.Contains("No file found", Submit(client, "/admin/ImportGiftCard.aspx", html, new Dictionary<string, string>(), "cmdImport"));

            var card1 = NewCardNumber();
            var card2 = NewCardNumber();
            // A tab or a semicolon separates the amount from the number: 25.50 + 10 = 35.50.
            var page = GiftImport(client, $"25.50\t{card1}\n10;{card2}\n");
            Assert.Contains("Import 2 gift cards for 35.50 total", page);
            Assert.Equal(25.50m, GiftBalance(card1));
            Assert.Equal(10m, GiftBalance(card2));
            // The imported rows are dated yesterday.
            Assert.Equal(DateTime.Today.AddDays(-1), Convert.ToDateTime(Site.Scalar("select max([date]) from gift where number = @n", new SqlParameter("@n", card1))));
        }

        [Fact]
        public void CardNumbersAreNormalizedAndCheckedAndNegativesFlipped()
        {
            var client = Site.SignedIn(Permission.WebsiteManageAll);
            var digits = new Random().Next(100000, 999999).ToString();
            var empty = NewCardNumber();
            // Four rows: a letter prefix with 6 digits, an amount of 0, a number with letters and
            // a dash, and a negative amount; only the first is imported, for a total of 5.
            var page = GiftImport(client, $"5;AMIS{digits}\n0;{empty}\n3;12AB-{_tag}\n-4;{NewCardNumber()}\n");
            // AMIS plus 6 digits is lowered and padded with two zeros.
            Assert.Equal(5m, GiftBalance("amis00" + digits));
            Assert.Contains("Carte cadeau #" + empty + " a est vide", page);
            Assert.Contains("Format du numéro de la carte rejeté: 3;12AB-" + _tag, page);
            Assert.Contains("a une valeur de -4", page);
            Assert.Contains("Import 1 gift cards for 5 total", page);

            var negative = NewCardNumber();
            // With chkNegative the amount -7 is imported as 7.
            GiftImport(client, $"-7;{negative}\n", "chkNegative");
            Assert.Equal(7m, GiftBalance(negative));
        }

        [Fact]
        public void CreditWrittenIsTheDifferenceFromTheBalance()
        {
            var client = Site.SignedIn(Permission.CustomerManagementEdit);
            var email = $"credit-{_tag}@example.com";
            // A customer with a credit of 10 in its data and a matching credit row.
            var id = Site.Insert("customer", JsonConvert.SerializeObject(new { FirstName = "Anne", LastName = "Roy", Email = email, Credit = 10m }));
            Site.Scalar("update customer set Email = @e where id = @id; insert into credit (IdCustomer, Amount, [Date]) values (@id, 10, getdate())",
                new SqlParameter("@e", email), new SqlParameter("@id", id));
            var options = new Dictionary<string, string> { ["chkUpdateIfExisting"] = "on" };

            Import(client, "/admin/ImportCustomer.aspx", $"Courriel;Credit\n{email};25\n", Encoding.UTF8, options);
            // Importing a credit of 25 adds one row of 15, the difference, so the rows again sum
            // to the customer's credit.
            Assert.Equal(new[] { 10m, 15m }, Rows2("select Amount from credit where IdCustomer = @id order by id", id));
            Assert.Equal(25m, (decimal)Data(Site.Scalar("select data from customer where id = @id", new SqlParameter("@id", id)))["Credit"]);

            // Same file again: the difference is 0 and no row is added.
            Import(client, "/admin/ImportCustomer.aspx", $"Courriel;Credit\n{email};25\n", Encoding.UTF8, options);
            Assert.Equal(2, Rows2("select Amount from credit where IdCustomer = @id order by id", id).Length);
        }

        private static decimal[] Rows2(string sql, int id)
        {
            var values = new List<decimal>();
            using (var c = new SqlConnection(Site.Db))
            {
                c.Open();
                var cmd = new SqlCommand(sql, c);
                cmd.Parameters.AddWithValue("@id", id);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        values.Add(Convert.ToDecimal(reader[0]));
                    }
                }
            }
            return values.ToArray();
        }

        [Fact]
        public void MatchModesFindTheExistingProduct()
        {
            var client = Site.SignedIn(Permission.CategoryEdit);
            // A brand category for the title match of mode 4.
            var brand = Site.Insert("category", JsonConvert.SerializeObject(new { TitleFr = "Acme " + _tag, Type = CategoryType.Brand, IdParent = 1 }));
            var byCode = InsertProduct(new { Code = "C" + _tag, TitleFr = "Code " + _tag, Price = 1 });
            // The barcode field holds two barcodes separated by a comma, and each one finds the
            // product.
            var byBarcode = InsertProduct(new { Code = "D" + _tag, BarCode = "111" + _tag + ",222" + _tag, TitleFr = "Barre " + _tag, Price = 1 });
            // A random reference, matched by mode 1.
            var byRef = InsertProduct(new { Code = "E" + _tag, IdReference = 700000 + new Random().Next(99999), TitleFr = "Ref " + _tag, Price = 1 });
            var bySupplier1 = InsertProduct(new { Code = "F" + _tag, CodeSupplier = "S" + _tag, TitleFr = "Fourn 1 " + _tag, Price = 1 });
            var bySupplier2 = InsertProduct(new { Code = "G" + _tag, CodeSupplier = "S" + _tag, TitleFr = "Fourn 2 " + _tag, Price = 1 });
            var byTitle = InsertProduct(new { Code = "H" + _tag, TitleFr = "Savon " + _tag, IdCategoryBrand = brand, Price = 1 });
            // Reads back the reference as stored.
            var idReference = (int)Data(Site.Scalar("select data from products where id = @id", new SqlParameter("@id", byRef)))["IdReference"];
            decimal Price(int id) => (decimal)Data(Site.Scalar("select data from products where id = @id", new SqlParameter("@id", id)))["Price"];
            // Each import updates existing products only, with the stock reset on.
            string ImportBy(int mode, string file) => Import(client, "/admin/ImportProduct.aspx", file, Encoding.UTF8,
                new Dictionary<string, string> { ["lstMatchBy"] = mode.ToString(), ["chkUpdateExisting"] = "on", ["chkInventoryReset"] = "on" });

            // 0: barcode then code, each value tried in both lookups: a code written in the barcode column finds its product.
            ImportBy(0, $"UPC;Prix\nC{_tag};2\n222{_tag};3\n");
            Assert.Equal(2m, Price(byCode));
            Assert.Equal(3m, Price(byBarcode));
            // 1: the reference.
            ImportBy(1, $"Id;Prix\n{idReference};4\n");
            Assert.Equal(4m, Price(byRef));
            // 2: the supplier's code updates every product that shares it; the stock reset of the products absent from the file leaves them.
            ImportBy(2, $"code fournisseur;Prix;Qty\nS{_tag};5;9\n");
            Assert.Equal(5m, Price(bySupplier1));
            Assert.Equal(5m, Price(bySupplier2));
            // Qty 9 is read from the first inventory of the second product sharing the supplier
            // code.
            Assert.Equal(9m, (decimal)Data(Site.Scalar("select data from products where id = @id", new SqlParameter("@id", bySupplier2)))["Inventories"].First.First["Qty"]);
            // 3: the barcode only: a code in the barcode column finds nothing.
            ImportBy(3, $"UPC;Prix\n111{_tag};6\nE{_tag};6\n");
            Assert.Equal(6m, Price(byBarcode));
            // E{tag} found nothing in mode 3, so the product keeps the 4 of the previous import.
            Assert.Equal(4m, Price(byRef));
            // 4: the French title, or the brand followed by the title.
            ImportBy(4, $"Titre;Prix\nAcme {_tag} Savon {_tag};7\n");
            Assert.Equal(7m, Price(byTitle));
        }

        [Fact]
        public void TaxCodesAndCategoryPathsAreReadAsWritten()
        {
            var client = Site.SignedIn(Permission.CategoryEdit);
            // K exists with tax F before the import.
            InsertProduct(new { Code = "K" + _tag, TitleFr = "Gardé " + _tag, TaxCode = "F", Price = 1 });
            // A "variation" row without its parent (WooCommerce off) keeps its own title.
            var file = "Code;Titre;Taxe;Categorie(s);Type\n"
                + $"K{_tag};Gardé {_tag};1;;\n"
                + $"L{_tag};Zéro {_tag};0;Jardin {_tag}(Outils {_tag}(Pelles {_tag}))/Promo {_tag};\n"
                + $"M{_tag};Fédérale {_tag};FED;;variation\n";
            // Updates existing products and imports new ones, new categories going under a root
            // named Import {tag}.
            Import(client, "/admin/ImportProduct.aspx", file, Encoding.UTF8,
                new Dictionary<string, string> { ["chkUpdateExisting"] = "on", ["chkIfNotFoundImport"] = "on", ["txtIfNotFoundImportIn"] = "Import " + _tag });

            // K's row gives tax 1 and M's gives FED, and both read F afterwards; L's 0 reads Z.
            Assert.Equal("F", (string)Product("K" + _tag)["TaxCode"]);
            Assert.Equal("Z", (string)Product("L" + _tag)["TaxCode"]);
            Assert.Equal("F", (string)Product("M" + _tag)["TaxCode"]);
            Assert.Equal("Fédérale " + _tag, (string)Product("M" + _tag)["TitleFr"]);
            var root = Category("Import " + _tag);
            var garden = Category("Jardin " + _tag);
            var tools = Category("Outils " + _tag);
            var shovels = Category("Pelles " + _tag);
            var promo = Category("Promo " + _tag);
            // Parentheses nest, so Jardin(Outils(Pelles)) makes a chain of three under the root;
            // the slash starts another path, Promo, also under the root.
            Assert.Equal((int)root["Id"], (int)garden["IdParent"]);
            Assert.Equal((int)garden["Id"], (int)tools["IdParent"]);
            Assert.Equal((int)tools["Id"], (int)shovels["IdParent"]);
            Assert.Equal((int)root["Id"], (int)promo["IdParent"]);
            var zero = Product("L" + _tag);
            // The product is in the root, the deepest category of the nested path and Promo, and
            // the deepest one is its default.
            Assert.Equal(new[] { (int)root["Id"], (int)shovels["Id"], (int)promo["Id"] }.OrderBy(i => i), zero["IdCategories"].Values<int>().OrderBy(i => i));
            Assert.Equal((int)shovels["Id"], (int)zero["IdCategoryDefault"]);

            // Acomba matrix without a title column: the template row (a code, no barcode) is read, its child without a title is listed as not imported.
            var page = Import(client, "/admin/ImportProduct.aspx", $"Code;UPC;Prix\nN{_tag};;3\n;9{_tag};4\n", Encoding.UTF8, On("chkIfNotFoundImport"), matrix: "chkMatrixAcomba");
            Assert.Contains("1 information non-importé / ignoré", page);
        }
    }
}
