/*
 * Tests the PrestaShop import against MySQL databases built from a small SQL dump. Each Shop loads
 * Dump into its own database and points the site's _MySql* settings at it; the Imported fixture
 * does this once per class, serves product images from a local HttpListener and runs the import,
 * so most tests only read what that import left. Ids in each dump start after a random N, so shops
 * never share references with each other or with earlier runs. The database settings are shared
 * site state, so any test that needs them calls Use again first.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Pos.Shared;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The PrestaShop import handlers (admin/import/PrestaShop) on the MySQL import database that the settings MySql* name.</summary>
    public class PrestaShopImportTests : IClassFixture<PrestaShopImportTests.Imported>
    {
        /// <summary>
        /// The same password serves the tests' own root connection and the site's _MySqlPassword
        /// setting.
        /// </summary>
        private const string Password = "YOUR_PASSWORD";
        private readonly Imported _shop;

        public PrestaShopImportTests(Imported shop) => _shop = shop;

        /// <summary>A PrestaShop dump with ids after n (unique: the site keeps them in Ref, ImportRef, CodeRef, IdReference).</summary>
        public static string Dump(int n, string t)
        {
            // a, b and c are the first three ids after n; tests address rows as n + 1, n + 2 and n
            // + 3.
            int a = n + 1, b = n + 2, c = n + 3;
            // The dump has French, English and Spanish; two stores; an active and an inactive
            // supplier; a root category b with child c at position 4; one brand; one option (group
            // a) with values a and b; a T-shirt (product a) with combinations a and b; and a mug
            // (product b) with only its base entry. Stock is 8 for the T-shirt's base entry, 3 and
            // 5 for its combinations and 4 for the mug. Image a is tied to combination a;
            // combination b has none.
            return $@"
CREATE TABLE ps_lang (id_lang int PRIMARY KEY, iso_code varchar(2));
INSERT INTO ps_lang VALUES (1,'fr'),(2,'en'),(3,'es');
CREATE TABLE ps_store (id_store int PRIMARY KEY, city varchar(64));
INSERT INTO ps_store VALUES ({a},'Québec {t}'),({b},'Lévis {t}');
CREATE TABLE ps_supplier (id_supplier int PRIMARY KEY, name varchar(64), active tinyint);
INSERT INTO ps_supplier VALUES ({a},'Fournisseur {t}',1),({b},'Ancien fournisseur {t}',0);
CREATE TABLE ps_category (id_category int PRIMARY KEY, id_parent int, level_depth int, position int, date_add datetime, active tinyint);
INSERT INTO ps_category VALUES ({c},{b},1,4,'2021-03-04 05:06:07',1),({b},0,0,0,'2020-01-02',1);
CREATE TABLE ps_category_lang (id_category int, id_lang int, name varchar(128), description text, meta_title varchar(128), meta_description varchar(255));
INSERT INTO ps_category_lang VALUES ({b},1,'Accueil {t}','','',''),({b},2,'Home {t}','','',''),
 ({c},1,'Vêtements {t}','Des vêtements','Vêtements SEO',''),({c},2,'Clothes {t}','Some clothes','Clothes SEO','');
CREATE TABLE ps_manufacturer (id_manufacturer int PRIMARY KEY, name varchar(64), active tinyint);
INSERT INTO ps_manufacturer VALUES ({a},'Marque {t}',1);
CREATE TABLE ps_manufacturer_lang (id_manufacturer int, id_lang int, description text, meta_title varchar(128), meta_description varchar(255));
INSERT INTO ps_manufacturer_lang VALUES ({a},1,'Une marque','',''),({a},2,'A brand','','');
CREATE TABLE ps_attribute (id_attribute int PRIMARY KEY, id_attribute_group int, position int);
INSERT INTO ps_attribute VALUES ({a},{a},0),({b},{a},1);
CREATE TABLE ps_attribute_group_lang (id_attribute_group int, id_lang int, public_name varchar(64));
INSERT INTO ps_attribute_group_lang VALUES ({a},1,'Taille {t}'),({a},2,'Size {t}');
CREATE TABLE ps_attribute_lang (id_attribute int, id_lang int, name varchar(64));
INSERT INTO ps_attribute_lang VALUES ({a},1,'Petit'),({a},2,'Small'),({b},1,'XL'),({b},2,'XL');
CREATE TABLE ps_product (id_product int PRIMARY KEY, id_supplier int, id_manufacturer int, id_category_default int, ean13 varchar(13), isbn varchar(32),
 upc varchar(12), price decimal(20,6), wholesale_price decimal(20,6), reference varchar(64), supplier_reference varchar(64));
INSERT INTO ps_product VALUES ({a},{a},{a},{c},'','','',25,10,'TS-{t}','F-TS'),({b},{b},{a},{c},'0629104150021','','',12.5,5,'MUG-{t}','F-MUG');
CREATE TABLE ps_product_lang (id_product int, id_lang int, name varchar(128), description text, meta_title varchar(128), meta_description varchar(255));
INSERT INTO ps_product_lang VALUES ({a},1,'T-shirt {t}','Un t-shirt','',''),({a},2,'T-shirt EN {t}','A t-shirt','',''),({a},3,'Camiseta {t}','Una camiseta','',''),
 ({b},1,'Tasse {t}','Une tasse','Tasse SEO',''),({b},2,'Mug {t}','A mug','','');
CREATE TABLE ps_product_attribute_combination (id_attribute int, id_product_attribute int);
INSERT INTO ps_product_attribute_combination VALUES ({a},{a}),({b},{b});
CREATE TABLE ps_stock_available (id_product int, id_product_attribute int, id_shop int, physical_quantity int);
INSERT INTO ps_stock_available VALUES ({a},0,1,8),({a},{a},1,3),({a},{b},1,5),({b},0,1,4);
CREATE TABLE ps_image (id_image int PRIMARY KEY, id_product int);
INSERT INTO ps_image VALUES ({a},{a}),({b},{b});
CREATE TABLE ps_product_attribute_image (id_product_attribute int, id_image int);
INSERT INTO ps_product_attribute_image VALUES ({a},{a});";
        }

        /// <summary>A shop of the dump in its own MySQL database, which the import settings name.</summary>
        public class Shop : IDisposable
        {
            /// <summary>
            /// A multiple of 10 between 1,000,000 and 8,999,990, so n + 1 to n + 4 stay clear of
            /// the ids of other shops in most runs.
            /// </summary>
            public readonly int N = new Random().Next(100000, 900000) * 10;
            public readonly string Tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            /// <summary>
            /// An administrator client with the permission the import handlers require, signed in
            /// once per shop.
            /// </summary>
            public readonly HttpClient Admin = Site.SignedIn(Permission.Administrator | Permission.PrivilegedButton4);
            public string Database => "presta_" + Tag;

            /// <summary>
            /// With load false the database is never created, for tests that create it themselves
            /// or need it missing; the settings point at it anyway.
            /// </summary>
            public Shop(bool load = true)
            {
                if (load) Site.MySqlSource(Database, Dump(N, Tag));
                Use(Admin, Database, Password);
            }

            /// <summary>
            /// IF EXISTS lets the drop pass when a test never created the database or already
            /// deleted it.
            /// </summary>
            public virtual void Dispose() => MySqlScalar($"DROP DATABASE IF EXISTS `{Database}`");
        }

        /// <summary>The shop imported once, its images served by the test (HttpListener) as a shop serves {UrlImages}/img/p/...</summary>
        public class Imported : Shop
        {
            private readonly HttpListener _images = new HttpListener();
            public readonly string UrlImages;
            public readonly HttpResponseMessage Response;

            public Imported()
            {
                // A random port from 20000 to 39999 on the loopback address; the import fetches
                // images from here as if from the shop's image server.
                UrlImages = $"http://127.0.0.1:{new Random().Next(20000, 40000)}/";
                _images.Prefixes.Add(UrlImages);
                _images.Start();
                // The loop answers every path, one request at a time, with Image(path); it ends
                // when Close makes GetContext throw.
                Task.Run(() =>
                {
                    while (true)
                    {
                        var c = _images.GetContext();
                        var bytes = Image(c.Request.Url.AbsolutePath);
                        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        c.Response.Close();
                    }
                });
                // The import runs only after the listener is started, because it downloads the
                // images while it runs.
                Response = Import(Admin, UrlImages);
            }

            /// <summary>
            /// The bytes depend only on the path, so a test can compute what the site should have
            /// stored for an image.
            /// </summary>
            public static byte[] Image(string path) => Encoding.UTF8.GetBytes("image " + path);

            public override void Dispose()
            {
                // The listener is closed before the database is dropped.
                _images.Close();
                base.Dispose();
            }
        }

        /// <summary>Points the import database settings at MariaDB and has the site read its settings again (AdminGeneral's button).</summary>
        private static void Use(HttpClient admin, string database, string password)
        {
            Site.SetSetting("_MySqlDatabase", database);
            Site.SetSetting("_MySqlUsername", "root");
            Site.SetSetting("_MySqlPassword", password);
            // cmdReloadSettings makes the site read the three settings just written; without it
            // the handlers would still use the old database.
            Assert.Equal(HttpStatusCode.OK, WebForm.Post(admin, "/AdminGeneral.aspx", new Dictionary<string, string>(), "cmdReloadSettings").StatusCode);
        }

        /// <summary>
        /// The import asks for store 1 and passes the base URL the images are fetched from.
        /// </summary>
        private static HttpResponseMessage Import(HttpClient admin, string urlImages) =>
            Post(admin, "/api/prestashop/import/products", $"{{\"UrlImages\":\"{urlImages}\",\"StoresToImport\":[1]}}");

        private static HttpResponseMessage Post(HttpClient admin, string path, string body = "") => admin.PostAsync(path, new StringContent(body)).Result;

        /// <summary>
        /// The connection names no database, so SQL must qualify tables with their database.
        /// </summary>
        private static object MySqlScalar(string sql)
        {
            using (var c = new MySqlConnection($"Server=localhost;Uid=root;Pwd={Password}"))
            {
                c.Open();
                return new MySqlCommand(sql, c).ExecuteScalar();
            }
        }

        /// <summary>
        /// Keeps only the table's rows, read as JSON objects, that the predicate accepts.
        /// </summary>
        private static List<JObject> Rows(string table, Func<JObject, bool> where) => ImportTests.Rows(table).Where(where).ToList();

        /// <summary>
        /// A category row with no Type counts as type 0. Ref is the PrestaShop id stored as a
        /// string.
        /// </summary>
        private static List<JObject> ByRef(CategoryType type, int id) => Rows("category", c => ((int?)c["Type"] ?? 0) == (int)type && (string)c["Ref"] == id.ToString());

        /// <summary>
        /// A product's CodeRef is "{product}-{combination}", with 0 for a product's base entry;
        /// Single fails on none or on a duplicate.
        /// </summary>
        private static JObject Product(string codeRef) => Rows("products", p => (string)p["CodeRef"] == codeRef).Single();

        /// <summary>
        /// Stock is the sum of the product's order lines, and 0 when it has none.
        /// </summary>
        private static decimal Stock(JObject product) =>
            Convert.ToDecimal(Site.Scalar("select isnull(sum(Qty), 0) from OrderLine where idProduct = @p", new SqlParameter("@p", (int)product["Id"])));

        [Fact]
        public void UploadLoadsTheDumpIntoANewImportDatabase()
        {
            using (var shop = new Shop(load: false))
            {
                // The upload creates the database the settings name and runs the dump in it.
                var response = Post(shop.Admin, "/api/prestashop/upload", Dump(shop.N, shop.Tag));
                Assert.Equal("DB importé", (string)JObject.Parse(Site.Text(response))["Text"]);
                Assert.Equal(2L, Convert.ToInt64(MySqlScalar($"select count(*) from `{shop.Database}`.ps_product")));
            }
        }

        [Fact]
        public void DbStatusReportsTheDatabaseAndMapsItsStores()
        {
            // Another test may have pointed the settings at its own database, so the fixture's
            // database is named again.
            Use(_shop.Admin, _shop.Database, Password);
            var status = JObject.Parse(Site.Text(Post(_shop.Admin, "/api/prestashop/db-status")));
            Assert.True((bool)status["IsDbPresent"]);
            // Both PrestaShop stores come back, in id order, each with its local store.
            Assert.Equal(new[] { _shop.N + 1, _shop.N + 2 }, status["Stores"].Select(s => (int)s["IdPrestaShop"]));
            foreach (var s in status["Stores"])
            {
                var store = Rows("stores", r => (int)r["Id"] == (int)s["IdOblelor"]).Single();
                Assert.Equal((int)s["IdPrestaShop"], (int)store["IdReference"]);
                // Stores created during the call are named after the city, which carries the tag;
                // they are deleted so later tests start from the stores that were there before.
                if (((string)store["Name"]).Contains(_shop.Tag)) Site.Scalar("delete from stores where id = @id", new SqlParameter("@id", (int)store["Id"]));
            }
        }

        [Fact]
        public void ImportBringsSuppliersCategoriesBrandsOptionsProductsAndStock()
        {
            int n = _shop.N;
            // Three products: the T-shirt's two combinations and the mug's base entry.
            Assert.Contains(JArray.Parse(Site.Text(_shop.Response)), m => (string)m["Text"] == "Produits importés: 3");
            var supplier = ByRef(CategoryType.Supplier, n + 1).Single();
            Assert.False((bool)ByRef(CategoryType.Supplier, n + 2).Single()["Active"]);
            var home = ByRef(CategoryType.Category, n + 2).Single();
            var clothes = ByRef(CategoryType.Category, n + 3).Single();
            // The root category goes under local category 1, and its child under the root's new
            // id.
            Assert.Equal(new[] { 1, (int)home["Id"] }, new[] { home, clothes }.Select(c => (int)c["IdParent"]));
            // DisplayOrder and DateAdded come straight from position and date_add.
            Assert.Equal(4, (int)clothes["DisplayOrder"]);
            Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7), (DateTime)clothes["DateAdded"]);
            var brand = ByRef(CategoryType.Brand, n + 1).Single();
            var option = Rows("attributs", a => (int?)a["ImportRef"] == n + 1).Single();
            Assert.True((bool)option["IsMatrix"]);
            Assert.Equal(new[] { n + 1, n + 2 }, option["Values"].Select(v => (int)v["ImportRef"]));

            // One product per combination ({id}-{combination}) and none for the base entry of the product.
            Assert.Empty(Rows("products", p => (string)p["CodeRef"] == $"{n + 1}-0"));
            // The T-shirt's first combination, which takes the option's first value.
            var small = Product($"{n + 1}-{n + 1}");
            var mug = Product($"{n + 2}-0");
            Assert.Equal(new object[] { "T-shirt " + _shop.Tag, 25m, 10m, supplier["Id"], brand["Id"], clothes["Id"], 1 },
                new object[] { (string)small["TitleFr"], (decimal)small["Price"], (decimal)small["CostMaterial"], small["IdCategorySuppliers"][0],
                    small["IdCategoryBrand"], small["IdCategoryDefault"], (int)small["AttributeValues"][(string)option["Id"]][0] });
            Assert.Equal("0629104150021", (string)mug["BarCode"]);

            // The image of id 123 is at {UrlImages}/img/p/1/2/3/123.jpg; a combination takes only its own images.
            var path = "/img/p/" + string.Join("/", (n + 2).ToString().ToCharArray()) + $"/{n + 2}.jpg";
            // Images live under the id's digits as folders: with n + 2 = 4567892 the path is
            // /img/p/4/5/6/7/8/9/2/4567892.jpg.
            Assert.Equal(Imported.Image(path), (byte[])Site.Scalar("select data from images where id = @id", new SqlParameter("@id", (int)mug["PictureId"])));
            // The second combination has no image of its own, and it does not get the product's.
            Assert.Empty(Product($"{n + 1}-{n + 2}")["Pictures"]);

            // Stock: an inventory transaction of the physical quantities.
            Assert.Equal(new[] { -3m, -5m, -4m }, new[] { small, Product($"{n + 1}-{n + 2}"), mug }.Select(Stock));
            Assert.Equal(DateTime.Today, Convert.ToDateTime(Site.Scalar("select max(o.DateCreated) from [Order] o join OrderLine l on l.idOrder = o.id where l.idProduct = @p", new SqlParameter("@p", (int)mug["Id"]))).Date); // dated the day it is made
            // The listing of the clothing category must show both imported products.
            var listing = Site.Text(Site.Get($"/fr/ListingPage2.aspx?cat={(int)clothes["Id"]}"));
            Assert.Contains("Tasse " + _shop.Tag, listing);
            Assert.Contains("T-shirt " + _shop.Tag, listing);
        }

        [Fact]
        public void DeleteDropsTheImportDatabase()
        {
            using (var shop = new Shop())
            {
                // The handler drops the database the settings name; the shop's Dispose then finds
                // nothing left to drop.
                Assert.Equal("Base de donnée effacé", (string)JObject.Parse(Site.Text(Post(shop.Admin, "/api/prestashop/import/delete")))["Text"]);
                Assert.Equal(0L, Convert.ToInt64(MySqlScalar($"select count(*) from INFORMATION_SCHEMA.SCHEMATA where SCHEMA_NAME = '{shop.Database}'")));
            }
        }

        [Fact]
        public void MistakesTheCodeChecksForGiveItsMessages()
        {
            using (var shop = new Shop(load: false))
            {
                // A wrong password must bring back MySQL's own message, in a 500 answer.
                Use(shop.Admin, shop.Database, "mauvais");
                var denied = Post(shop.Admin, "/api/prestashop/db-status");
                Assert.Equal(HttpStatusCode.InternalServerError, denied.StatusCode);
                Assert.Contains("Access denied for user 'root'", Site.Text(denied));

                // No import database: the connection names it.
                Use(shop.Admin, shop.Database, Password);
                Assert.Contains($"Unknown database '{shop.Database}'", Site.Text(Post(shop.Admin, "/api/prestashop/db-status")));
                // No body is posted, so the import has no options to read.
                Assert.Contains("options not defined", Site.Text(Post(shop.Admin, "/api/prestashop/import/products")));

                // A database without the PrestaShop tables: no stores, and no table dropped.
                Site.MySqlSource(shop.Database, "SELECT 1;");
                Assert.Equal(JTokenType.Null, JObject.Parse(Site.Text(Post(shop.Admin, "/api/prestashop/db-status")))["Stores"].Type);
                var deleted = JObject.Parse(Site.Text(Post(shop.Admin, "/api/prestashop/import/delete")));
                Assert.Equal("Base de donnée non trouvé", (string)deleted["Text"]);
                // The delete answers with an error message instead of dropping anything.
                Assert.Equal((int)MsgCategory.Error, (int)deleted["Category"]);
            }
        }

        [Fact]
        public void LanguagesAreMappedByIsoCodeAndOnlyFrenchAndEnglishKept()
        {
            int n = _shop.N;
            var tshirt = Product($"{n + 1}-{n + 1}");
            // Languages are matched by iso_code, not by id; the Spanish row is dropped.
            Assert.Equal(new[] { "T-shirt EN " + _shop.Tag, "A t-shirt", "Un t-shirt" }, new[] { "TitleEn", "DescriptionEn", "DescriptionFr" }.Select(f => (string)tshirt[f]));
            Assert.DoesNotContain("Camiseta", tshirt.ToString());
            Assert.Equal("Tasse SEO", (string)Product($"{n + 2}-0")["SeoTitle"]["Fr"]);
            var clothes = ByRef(CategoryType.Category, n + 3).Single();
            Assert.Equal("Clothes " + _shop.Tag, (string)clothes["TitleEn"]);
            Assert.Equal(new[] { "Vêtements SEO", "Clothes SEO" }, new[] { "Fr", "En" }.Select(l => (string)clothes["SeoTitle"][l]));
            var brand = ByRef(CategoryType.Brand, n + 1).Single();
            Assert.Equal(new[] { "Une marque", "A brand" }, new[] { "DescriptionFr", "DescriptionEn" }.Select(f => (string)brand[f]));

            // An option's English name or value is kept only where it differs from the French.
            var option = Rows("attributs", a => (int?)a["ImportRef"] == n + 1).Single();
            Assert.Equal("Size " + _shop.Tag, (string)option["NameEn"]);
            // Value a has English "Small" and French "Petit", so TitleEn is kept; value b is "XL"
            // in both, so TitleEn stays null.
            Assert.Equal("Small", (string)option["Values"][0]["TitleEn"]);
            Assert.Equal("XL", (string)option["Values"][1]["TitleFr"]);
            Assert.Null((string)option["Values"][1]["TitleEn"]);
        }

        [Fact]
        public void ASecondImportAddsOnlyWhatIsNew()
        {
            using (var shop = new Shop())
            {
                int n = shop.N;
                var t = shop.Tag;
                // The fixture's image server answers any path, so it serves this shop's images
                // too.
                Import(shop.Admin, _shop.UrlImages);
                var before = new[] { $"{n + 1}-{n + 1}", $"{n + 2}-0" }.Select(c => (int)Product(c)["Id"]).ToList();
                var stockBefore = Stock(Product($"{n + 2}-0"));

                // The same dump is loaded again with a new supplier, a new category under the
                // root, and a new product using them with a stock of 2.
                Site.MySqlSource(shop.Database, Dump(n, t) + $@"
INSERT INTO ps_supplier VALUES ({n + 3},'Nouveau {t}',1);
INSERT INTO ps_category VALUES ({n + 4},{n + 3},2,0,'2022-01-01',1);
INSERT INTO ps_category_lang VALUES ({n + 4},1,'Chandails {t}','','','');
INSERT INTO ps_product VALUES ({n + 3},{n + 3},{n + 1},{n + 4},'','','',30,12,'CH-{t}','');
INSERT INTO ps_product_lang VALUES ({n + 3},1,'Chandail {t}','','','');
INSERT INTO ps_stock_available VALUES ({n + 3},0,1,2);");
                // Four now: the three already imported plus the new one.
                Assert.Contains(JArray.Parse(Site.Text(Import(shop.Admin, _shop.UrlImages))), m => (string)m["Text"] == "Produits importés: 4");

                // Each reference is found once, so nothing already imported was added again.
                Assert.All(new[] { n + 1, n + 2, n + 3 }, id => Assert.Single(ByRef(CategoryType.Supplier, id)));
                Assert.All(new[] { n + 2, n + 3, n + 4 }, id => Assert.Single(ByRef(CategoryType.Category, id)));
                Assert.Single(ByRef(CategoryType.Brand, n + 1));
                Assert.Single(Rows("attributs", a => (int?)a["ImportRef"] == n + 1));
                // The products already imported keep their ids.
                Assert.Equal(before, new[] { $"{n + 1}-{n + 1}", $"{n + 2}-0" }.Select(c => (int)Product(c)["Id"]));
                var added = Product($"{n + 3}-0");
                Assert.Equal(ByRef(CategoryType.Category, n + 4).Single()["Id"], added["IdCategoryDefault"]);
                Assert.Equal(ByRef(CategoryType.Supplier, n + 3).Single()["Id"], added["IdCategorySuppliers"][0]);
                Assert.Equal(-2m, Stock(added));
                // The stock already imported is in the product's: the rerun moves none of it again.
                Assert.Equal(stockBefore, Stock(Product($"{n + 2}-0")));
            }
        }

        [Fact]
        public void StoresAreMappedByTheirReferenceAndAnUnknownOneGetsANewStore()
        {
            using (var shop = new Shop())
            {
                int n = shop.N;
                // A local store that already has IdReference n + 1 must be used for the first
                // PrestaShop store.
                var mapped = Site.Insert("stores", $"{{\"Name\":\"Magasin {shop.Tag}\",\"IdReference\":{n + 1}}}");
                var first = JObject.Parse(Site.Text(Post(shop.Admin, "/api/prestashop/db-status")))["Stores"];
                // The second PrestaShop store has no match, so a store is created, named "{city}
                // #{id}".
                var created = Rows("stores", s => (int?)s["IdReference"] == n + 2).Single();
                Assert.Equal($"Lévis {shop.Tag} #{n + 2}", (string)created["Name"]);
                Assert.Equal(new[] { mapped, (int)created["Id"] }, first.Select(s => (int)s["IdOblelor"]));

                // Asked again: the same stores, none created.
                Assert.Equal(first.ToString(), JObject.Parse(Site.Text(Post(shop.Admin, "/api/prestashop/db-status")))["Stores"].ToString());
                Assert.Single(Rows("stores", s => (int?)s["IdReference"] == n + 2));
                // Both stores are deleted so they do not remain in the site.
                Site.Scalar("delete from stores where id in (@m, @c)", new SqlParameter("@m", mapped), new SqlParameter("@c", (int)created["Id"]));

                // With no local store at all, each shop gets a new one.
                var stores = Rows("stores", s => true);
                Site.Scalar("delete from stores");
                try
                {
                    Assert.Equal(HttpStatusCode.OK, Post(shop.Admin, "/api/prestashop/db-status").StatusCode);
                    Assert.Equal(new[] { $"Québec {shop.Tag} #{n + 1}", $"Lévis {shop.Tag} #{n + 2}" }, Rows("stores", s => true).OrderBy(s => (int)s["Id"]).Select(s => (string)s["Name"]));
                }
                finally
                {
                    Site.Scalar("delete from stores");
                    // identity_insert lets the saved stores return with their original ids, which
                    // other rows refer to.
                    stores.ForEach(s => Site.Scalar("set identity_insert stores on; insert into stores (id, data) values (@id, @d); set identity_insert stores off",
                        new SqlParameter("@id", (int)s["Id"]), new SqlParameter("@d", Encoding.UTF8.GetBytes(s.ToString()))));
                }
            }
        }
    }
}
