/*
 * Exercises the administrator page that replaces the site's catalogue and customers with a shop
 * read from a MySQL database. The shared fixture builds that database and the image files, records
 * the state that the import resets, and runs the import once. The facts then read the imported
 * rows through ImportTests.Rows and the site's pages. The fixture's Dispose restores the identity
 * counters, the base products and the file system. The last fact drops the source database and
 * checks that a failed import deletes nothing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using Pos.Shared;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>admin/ImportDatabaseCubeCart.aspx: the site's catalogue and customers replaced by a CubeCart shop (MySQL database briririx, images in the Windows folder the page names).</summary>
    public class CubeCartImportTests : IClassFixture<CubeCartImportTests.Shop>
    {
        private const string Page = "/admin/ImportDatabaseCubeCart.aspx";

        /// <summary>
        /// The shop the test writes, imported once by an administrator opening the page. Under Mono the
        /// page's C:\Users\...\source\ is relative to the host's working directory (the repository):
        /// File.Exists looks for the name with its backslashes, File.ReadAllBytes for it with slashes.
        /// </summary>
        public class Shop : IDisposable
        {
            private const string Folder = @"C:\Users\devuser\Desktop\selvilio\public_html\images\source\";
            /// <summary>
            /// Six hex characters put into every name, code and email, so each row of this run can
            /// be found with Single among the rows other tests leave behind.
            /// </summary>
            public readonly string Tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            /// <summary>
            /// Random 16-byte file contents; the facts compare the bytes the site serves against
            /// them.
            /// </summary>
            public readonly byte[] Apple = Guid.NewGuid().ToByteArray(), Logo = Guid.NewGuid().ToByteArray(), Fruits = Guid.NewGuid().ToByteArray();
            public readonly int IdProductBefore;
            public readonly HttpClient Admin;
            public readonly HttpResponseMessage Response;
            private readonly string[] _links;
            /// <summary>
            /// Order matters only because _counters is filled and read by the same index; Order is
            /// bracketed because it is a reserved word in SQL Server.
            /// </summary>
            private static readonly string[] Tables = { "images", "category", "products", "OrderLine", "[Order]", "customer" };
            private readonly int[] _counters;
            private readonly List<object[]> _baseProducts = new List<object[]>();

            /// <summary>
            /// libc is called directly, so the fixture only runs where libc exists; symlink returns
            /// 0 on success.
            /// </summary>
            [DllImport("libc")] private static extern int symlink(string target, string link);
            [DllImport("libc")] private static extern int unlink(string path);

            public Shop()
            {
                var t = Tag;
                // The rows cover each case the facts check: category 3 names a parent 99 that does
                // not exist, category images are a file id, an empty string or NULL, and
                // manufacturer 2 has logo 0. Product 10 has one main image among three, and file 3
                // is never written to disk. Product 11 has a zero date and no stock. Alice's
                // password is MD5 of MD5(salt) followed by MD5(password). Her billing and shipping
                // addresses differ, while Bob's two are equal. Names carry &amp; so the facts can
                // check that the entity comes out as &.
                Site.MySqlSource("briririx", $@"
CREATE TABLE ij8i_cubecart_filemanager (file_id int, filename varchar(255), md5hash varchar(32));
CREATE TABLE ij8i_cubecart_category (cat_id int, cat_parent_id int, cat_name varchar(255), cat_image varbinary(250));
CREATE TABLE ij8i_cubecart_manufacturers (id int, name varchar(255), image int);
CREATE TABLE ij8i_cubecart_image_index (product_id int, file_id int, main_img tinyint);
CREATE TABLE ij8i_cubecart_inventory (product_id int, product_code varchar(64), name varchar(255), description text, sale_price decimal(16,2), cost_price decimal(16,2),
  product_weight decimal(10,3), date_added datetime, cat_id int, manufacturer int, stock_level int);
CREATE TABLE ij8i_cubecart_geo_country (id int, name varchar(255));
CREATE TABLE ij8i_cubecart_customer (customer_id int, email varchar(255), first_name varchar(255), last_name varchar(255), phone varchar(32), mobile varchar(32),
  registered int, salt varchar(32), password varchar(64), country int);
CREATE TABLE ij8i_cubecart_addressbook (customer_id int, billing tinyint, `default` tinyint, line1 varchar(255), line2 varchar(255), town varchar(255), state varchar(255), postcode varchar(16));
INSERT INTO ij8i_cubecart_filemanager VALUES (1, 'p{t}/pomme.png', 'md5pomme{t}'), (2, 'logo-{t}.png', 'md5logo{t}'), (3, 'absente-{t}.png', 'md5absente{t}'), (4, 'fruits-{t}.png', 'md5fruits{t}');
INSERT INTO ij8i_cubecart_category VALUES (1, 0, 'Fruits {t}', '4'), (2, 1, 'Pommes &amp; poires {t}', ''), (3, 99, 'Orpheline {t}', NULL);
INSERT INTO ij8i_cubecart_manufacturers VALUES (1, 'Verger {t}', 2), (2, 'Sans logo {t}', 0);
INSERT INTO ij8i_cubecart_image_index VALUES (10, 4, 0), (10, 1, 1), (10, 3, 0);
INSERT INTO ij8i_cubecart_inventory VALUES (10, 'POM-{t}', 'Pomme &amp; cie {t}', '<p>Croquante</p>', 2.50, 1.10, 0.250, '2020-05-06 10:00:00', 2, 1, 7),
  (11, 'POI-{t}', 'Poire {t}', 'Juteuse', 3.00, 1.50, 0.300, '0000-00-00 00:00:00', 3, 0, 0);
INSERT INTO ij8i_cubecart_geo_country VALUES (38, 'Canada');
INSERT INTO ij8i_cubecart_customer VALUES (1, 'alice-{t}@example.com', 'Alice', 'Tremblay', '(514) 555-1234', '438-555-9876', 1600000000, 'sel{t}', MD5(CONCAT(MD5('sel{t}'), MD5('pomme{t}'))), 38),
  (2, 'bob-{t}@example.com', 'Bob', 'Roy', '', '', 1500000000, '', 'hash', 38);
INSERT INTO ij8i_cubecart_addressbook VALUES (1, 0, 0, '2 rue Livraison', '', 'Laval', 'QC', 'H7A 1A1'), (1, 1, 1, '1 rue Facture', 'app. 3', 'Montréal', 'QC', 'H2X 1Y4'),
  (2, 1, 1, '5 rue Unique', '', 'Québec', 'QC', 'G1R 1A1'), (2, 0, 0, '5 rue Unique', '', 'Québec', 'QC', 'G1R 1A1');");
                // The real files go under the folder with slashes, so "C:\...\source\" becomes a
                // tree of directories below Site.Root.
                var real = Site.Root + "/" + Folder.Replace('\\', '/');
                Directory.CreateDirectory(real + "p" + t);
                File.WriteAllBytes(real + $"p{t}/pomme.png", Apple);
                File.WriteAllBytes(real + $"logo-{t}.png", Logo);
                File.WriteAllBytes(real + $"fruits-{t}.png", Fruits);
                _links = new[] { "p" + t, $"logo-{t}.png", $"fruits-{t}.png" };
                foreach (var entry in _links)
                {
                    // Each link is a single entry in Site.Root whose name is the whole backslashed
                    // path plus the entry. It points at the real file, so both the backslash name
                    // and the slash name reach the same bytes.
                    Assert.Equal(0, symlink(real + entry, Site.Root + "/" + Folder + entry));
                }
                // A product that exists before the import; the first fact checks it is gone
                // afterwards.
                IdProductBefore = Site.Insert("products", "{\"Code\":\"AVANT-" + t + "\"}");
                // The opening stock goes to a point of sale of the first active store.
                var store = ImportTests.Rows("stores").First(s => (bool?)s["Enable"] == true);
                // Inserted before the import so the opening stock has a point of sale to be
                // recorded on.
                Site.Insert("pos", $"{{\"Name\":\"Caisse {t}\",\"IdStore\":{store["Id"]}}}");
                using (var c = new SqlConnection(Site.Db))
                {
                    c.Open();
                    // These products are read now because the import deletes them and Dispose must
                    // insert them again with the same code and Data.
                    var reader = new SqlCommand("select code, Data from products where code in ('CertificatCadeau', 'DepotSecurite', 'Note', 'DiversTaxable', 'DiversSansTaxes', 'DiversTPSSeulement')", c).ExecuteReader();
                    while (reader.Read()) _baseProducts.Add(new[] { reader[0], reader[1] });
                }
                // Inserting an empty row and reading SCOPE_IDENTITY records each table's current
                // identity value before the import numbers the table from 1 again.
                _counters = Tables.Select(table => Convert.ToInt32(Site.Scalar($"insert into {table} (data) values (null); select SCOPE_IDENTITY()"))).ToArray();
                // The import runs here, once for the whole class; xUnit builds this fixture before
                // the first fact and disposes it after the last, so every fact reads the same
                // imported data.
                Admin = Site.SignedIn(Permission.Administrator);
                Response = Admin.GetAsync(Page).Result;
            }

            public void Dispose()
            {
                // The job numbers these tables from 1 again; promotions, credits, carts still name the old ids: the counters go back past them and past the job's rows.
                for (var i = 0; i < Tables.Length; i++)
                {
                    // Removes the marker row inserted in the constructor.
                    Site.Scalar($"delete from {Tables[i]} where id = {_counters[i]}");
                    // The reseed value is the higher of the old counter and the largest id the
                    // import left. For example, a counter of 120 with imported ids up to 40
                    // reseeds to 120, so the next row gets 121 and no old reference is reused.
                    var past = Math.Max(_counters[i], Convert.ToInt32(Site.Scalar($"select isnull(max(id), 0) from {Tables[i]}")));
                    Site.Scalar($"DBCC CHECKIDENT ('{Tables[i]}', RESEED, {past})");
                }
                // and the products the first start made (gift card, deposit, note, miscellaneous), which the start makes only once, are put back.
                _baseProducts.ForEach(p => Site.Scalar("insert into products (code, Data) values (@c, @d)", new SqlParameter("@c", p[0]), new SqlParameter("@d", p[1])));
                foreach (var entry in _links)
                {
                    unlink(Site.Root + "/" + Folder + entry);
                }
                // Removes the whole real tree made by CreateDirectory, since every real path
                // starts with Site.Root plus "/C:".
                Directory.Delete(Site.Root + "/C:", true);
            }
        }

        private readonly Shop _shop;

        public CubeCartImportTests(Shop shop)
        {
            _shop = shop;
        }

        /// <summary>
        /// Single throws when no row matches or when several do, so a duplicated or missing import
        /// fails the fact.
        /// </summary>
        private static JObject Row(string table, string field, string value) => ImportTests.Rows(table).Single(r => (string)r[field] == value);

        /// <summary>
        /// Finds an imported image by the md5hash of its file-manager row; the cast throws when no
        /// image has that hash.
        /// </summary>
        private static int Image(string md5) => (int)Site.Scalar("select id from images where md5 = @m", new SqlParameter("@m", md5));

        [Fact]
        public void TheShopReplacesTheSiteCatalogueAndCustomers()
        {
            Assert.Equal(HttpStatusCode.OK, _shop.Response.StatusCode);
            Assert.Equal(0, Site.Count("select count(*) from products where id = @id", new SqlParameter("@id", _shop.IdProductBefore)));

            var apple = Row("products", "Code", "POM-" + _shop.Tag);
            // The product URL with any slug answers with a redirect, and the page is read from its
            // Location.
            var moved = Site.Get($"/fr/p/{apple["Id"]}/x");
            var page = Site.Text(Site.Get(moved.Headers.Location.OriginalString));
            Assert.Contains("Pomme & cie " + _shop.Tag, page);
            Assert.Contains("Verger " + _shop.Tag, page);
            Assert.Contains("$2.50", page);
            // The image served under the product's PictureId must be the bytes written to the
            // linked file.
            Assert.Equal(_shop.Apple, Site.Get($"/i/{apple["PictureId"]}.png").Content.ReadAsByteArrayAsync().Result);
            Assert.Equal("Tremblay", (string)Row("customer", "Email", $"alice-{_shop.Tag}@example.com")["LastName"]);
            // A stock level of 7 becomes one opening line with quantity -7, as the stock is
            // entered as a return.
            Assert.Equal(-7m, Convert.ToDecimal(Site.Scalar("select sum(Qty) from OrderLine where idProduct = @p", new SqlParameter("@p", (int)apple["Id"]))));
        }

        [Fact]
        public void CategoriesKeepTheirParentsOrphansGoUnderImporteesAndManufacturersBecomeBrands()
        {
            var fruits = Row("category", "TitleFr", "Fruits " + _shop.Tag);
            // A top-level category, whose parent was 0, hangs under the category with id 1.
            Assert.Equal(1, (int)fruits["IdParent"]);
            Assert.Equal(Image("md5fruits" + _shop.Tag), (int)fruits["ImageId"]);
            var pears = Row("category", "TitleFr", "Pommes & poires " + _shop.Tag);
            Assert.Equal((int)fruits["Id"], (int)pears["IdParent"]);
            // An empty image string gives 0, as do NULL and a manufacturer logo of 0 below.
            Assert.Equal(0, (int)pears["ImageId"]);
            var orphan = Row("category", "TitleFr", "Orpheline " + _shop.Tag);
            // A category whose parent is not in the shop is put under a category titled Importées,
            // which itself sits under category 1.
            var imported = ImportTests.Rows("category").Single(c => (int)c["Id"] == (int)orphan["IdParent"]);
            Assert.Equal("Importées", (string)imported["TitleFr"]);
            Assert.Equal(0, (int)orphan["ImageId"]); // its image NULL
            Assert.Equal(1, (int)imported["IdParent"]);

            var brand = Row("category", "TitleFr", "Verger " + _shop.Tag);
            Assert.Equal((int)CategoryType.Brand, (int)brand["Type"]);
            Assert.Equal(Image("md5logo" + _shop.Tag), (int)brand["ImageId"]);
            Assert.Equal(0, (int)Row("category", "TitleFr", "Sans logo " + _shop.Tag)["ImageId"]);
        }

        [Fact]
        public void ProductsTakeTheMainImageFirstTheirStockAndTheFirstOfTheYearForADateOfZero()
        {
            var apple = Row("products", "Code", "POM-" + _shop.Tag);
            Assert.Equal(new DateTime(2020, 5, 6, 10, 0, 0), (DateTime)apple["DateCreated"]);
            var pears = (int)Row("category", "TitleFr", "Pommes & poires " + _shop.Tag)["Id"];
            Assert.Equal(pears, (int)apple["IdCategoryDefault"]);
            Assert.Equal((int)Row("category", "TitleFr", "Verger " + _shop.Tag)["Id"], (int)apple["IdCategoryBrand"]);
            // Main image first; the file not in the folder is left out.
            Assert.Equal(Image("md5pomme" + _shop.Tag), (int)apple["PictureId"]);
            // The main image becomes PictureId and the remaining images keep their order in
            // Pictures. The file that was never written is skipped, which leaves only the fruits
            // image.
            Assert.Equal(new[] { Image("md5fruits" + _shop.Tag) }, apple["Pictures"].Values<int>());

            var pear = Row("products", "Code", "POI-" + _shop.Tag);
            // A zero date becomes the first of January of the current year, so the expected value
            // is computed the same way when the test runs.
            Assert.Equal(new DateTime(DateTime.Today.Year, 1, 1), (DateTime)pear["DateCreated"]);
            Assert.Equal(0, (int)pear["IdCategoryBrand"]);

            // The opening stock: one return of the stock levels, only those above 0.
            var order = Site.Scalar("select idOrder from OrderLine where idProduct = @p", new SqlParameter("@p", (int)apple["Id"]));
            Assert.Equal((int)TransactionType.Return, Convert.ToInt32(Site.Scalar("select type from [Order] where id = @id", new SqlParameter("@id", order))));
            // Product 11 had stock 0, so no opening line is made for it.
            Assert.Equal(0, Site.Count("select count(*) from OrderLine where idProduct = @p", new SqlParameter("@p", (int)pear["Id"])));
        }

        [Fact]
        public void CustomersTakeTheBillingAddressAndAShippingAddressOnlyWhenItDiffers()
        {
            var alice = Row("customer", "Email", $"alice-{_shop.Tag}@example.com");
            // Only the digits of the phone are kept, so "(514) 555-1234" gives "5145551234".
            Assert.Equal("5145551234", (string)alice["Phone"]);
            // LastLogIn comes from the registered column, read as seconds since the Unix epoch in
            // UTC.
            Assert.Equal(new DateTime(2020, 9, 13, 12, 26, 40, DateTimeKind.Utc), ((DateTime)alice["LastLogIn"]).ToUniversalTime());
            Assert.Equal("sel" + _shop.Tag, (string)alice["Salt"]);
            // She signs in with her password, as CubeCart hashed it with her salt.
            HttpStatusCode SignIn(string password) => WebForm.Post(Site.Client(new CookieContainer()), "/fr/Login.aspx",
                new Dictionary<string, string> { ["txtEmail"] = $"alice-{_shop.Tag}@example.com", ["txtPassword"] = password }, "cmdLoggin").StatusCode;
            // A correct password answers with a redirect; a wrong one redisplays the login page
            // with 200.
            Assert.Equal(HttpStatusCode.Redirect, SignIn("pomme" + _shop.Tag));
            Assert.Equal(HttpStatusCode.OK, SignIn("poire" + _shop.Tag));
            Assert.Equal("Canada", (string)alice["Country"]);
            Assert.Equal("1 rue Facture", (string)alice["Address1"]);
            Assert.True((bool)alice["IsShipAddressDifferent"]);
            Assert.Equal("2 rue Livraison", (string)alice["ShipAddress1"]);

            var bob = Row("customer", "Email", $"bob-{_shop.Tag}@example.com");
            Assert.False((bool)bob["IsShipAddressDifferent"]);
            // Bob's billing and shipping rows hold the same address, so no shipping address is
            // copied.
            Assert.Null((string)bob["ShipAddress1"]);
        }

        [Fact]
        public void AMissingDatabaseStopsTheImportBeforeAnythingIsDeleted()
        {
            // Dropping the source makes the next import fail. The other facts read only rows
            // already imported into the site's SQL Server database, so the order in which the
            // facts run does not change their result.
            using (var conn = new MySql.Data.MySqlClient.MySqlConnection("Server=localhost;Uid=root;Pwd=YOUR_PASSWORD"))
            {
                conn.Open();
                new MySql.Data.MySqlClient.MySqlCommand("DROP DATABASE IF EXISTS briririx", conn).ExecuteNonQuery();
            }
            var response = _shop.Admin.GetAsync(Page).Result;
            // The MySQL error reaches the response as a 500 whose text names the unknown database.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("Unknown database 'briririx'", Site.Text(response));
            // The imported product is still there exactly once, so the failed import deleted
            // nothing.
            Assert.Equal(1, Site.Count("select count(*) from products where code = @c", new SqlParameter("@c", "POM-" + _shop.Tag)));
        }
    }
}
