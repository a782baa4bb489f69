/*
 * Tests the one-time shop imports end to end, in two groups. Each test writes a MySQL source
 * database with MySqlSource, posts to or opens the admin import page as a user who has the
 * OneTimeImportation permission, and then reads the stored JSON rows back through Row and
 * IdOfCode. OpenCart tests drive the form with the OpenCart helper, and MediaWeb tests trigger the
 * import with a plain GET through MediaWeb. Images come from small PNGs built by Png, so stored
 * pictures can be compared byte for byte. Some tests finish by fetching the public shop pages
 * through Shop to check that imported data is shown.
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
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pos.Shared;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The one-time imports of MySQL shops: OpenCart (admin/onetime/ImportOpenCart.aspx), old MediaWeb shop (ImportProductMediaWeb.aspx).</summary>
    public class OpenCartImportTests
    {
        /// <summary>
        /// Eight hex characters of a new GUID are appended to names, codes, folders and database
        /// names. Rows and files made by one test therefore never match another test's text
        /// assertions, even in shared tables.
        /// </summary>
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        // Source ids, kept in Ref / IdReference beside other imports' ones.
        private readonly int _id = new Random().Next(1000, 2000000) * 1000;

        /// <summary>
        /// The {0} placeholder takes the table prefix (oc_, oc2_ or oc3_) through string.Format.
        /// The script has no other braces, so Format leaves the SQL untouched.
        /// </summary>
        private const string OpenCartTables = @"
CREATE TABLE {0}product (product_id int PRIMARY KEY, model varchar(64), image varchar(255), price decimal(15,4), manufacturer_id int);
CREATE TABLE {0}product_description (product_id int, language_id int, name varchar(255), description text);
CREATE TABLE {0}product_image (product_id int, image varchar(255), sort_order int);
CREATE TABLE {0}product_to_category (product_id int, category_id int);
CREATE TABLE {0}category (category_id int PRIMARY KEY, parent_id int);
CREATE TABLE {0}category_description (category_id int, language_id int, name varchar(255), description text);
CREATE TABLE {0}manufacturer (manufacturer_id int PRIMARY KEY, name varchar(64));
";

        /// <summary>
        /// These table names have no prefix: the MediaWeb page always reads the same names from the
        /// fixed database dalvovex.
        /// </summary>
        private const string MediaWebTables = @"
CREATE TABLE categories (categories_id int PRIMARY KEY, categories_image varchar(64), parent_id int);
CREATE TABLE categories_description (categories_id int, language_id int, categories_name varchar(32));
CREATE TABLE products (products_id int PRIMARY KEY, products_model varchar(12), products_image varchar(64), products_status tinyint);
CREATE TABLE products_description (products_id int, language_id int, products_name varchar(64), products_description text);
CREATE TABLE products_to_categories (products_id int, categories_id int);
";

        /// <summary>
        /// Parses the UTF-8 JSON held in the data column of the row with this id. If the row is
        /// missing, the casts or GetString throw and the test fails instead of seeing a null
        /// object.
        /// </summary>
        private static JObject Row(string table, int id) =>
            JObject.Parse(Encoding.UTF8.GetString((byte[])Site.Scalar($"select data from {table} where id = @id", new SqlParameter("@id", id))));

        /// <summary>
        /// Unboxing a null scalar throws, so this fails the test when the import created no product
        /// with that code.
        /// </summary>
        private static int IdOfCode(string code) => (int)Site.Scalar("select id from products where code = @c", new SqlParameter("@c", code));

        /// <summary>
        /// Draws an 8x8 image in one colour and returns the PNG bytes. Different colours give
        /// different bytes, which lets the tests tell a product picture from a category picture.
        /// </summary>
        private static byte[] Png(Color color)
        {
            using (var bitmap = new Bitmap(8, 8))
            using (var stream = new MemoryStream())
            {
                // Graphics is disposed before Save so the Clear has been applied to the bitmap
                // when it is encoded.
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.Clear(color);
                }
                bitmap.Save(stream, ImageFormat.Png);
                // ToArray copies the whole buffer whatever the stream's position is, so no rewind
                // is needed after Save.
                return stream.ToArray();
            }
        }

        /// <summary>The shop's page at this address (following its move to the one with the title).</summary>
        private static string Shop(string path)
        {
            // Follows one permanent redirect, through its Location header, to the page with the
            // title in its address. Any other status is read as is.
            var response = Site.Get(path);
            return Site.Text(response.StatusCode == HttpStatusCode.MovedPermanently ? Site.Get(response.Headers.Location.ToString()) : response);
        }

        /// <summary>
        /// Posts the import form with the database name, the user root and the password, and clicks
        /// the named button: cmdTestConnection only counts the products, cmdImportProduct imports
        /// them. Returns the resulting page text.
        /// </summary>
        private static string OpenCart(HttpClient admin, string database, string password, string button) =>
            Site.Text(WebForm.Post(admin, "/admin/onetime/ImportOpenCart.aspx",
                new Dictionary<string, string> { ["txtDbName"] = database, ["txtDbUsername"] = "root", ["txtDebPassword"] = password }, button));

        // 1. OpenCart

        [Fact]
        public void OpenCartProductsAreImportedWithImagesCategoriesAndBrand()
        {
            // Ids are offsets from _id, which is a multiple of 1000. Each test uses its own
            // offsets, so they do not collide. For example, with _id = 7000 the brand is 7001 and
            // the product is 7004.
            int brand = _id + 1, parent = _id + 2, child = _id + 3, product = _id + 4;
            // product.image stores 'catalog/oc-{tag}/main.png', so this folder under Site.Root/src
            // is where the import is expected to read it from.
            var folder = Path.Combine(Site.Root, "src", "catalog", "oc-" + _tag);
            Directory.CreateDirectory(folder);
            try
            {
                // OpenCart's images are read from this site's own disk.
                File.WriteAllBytes(Path.Combine(folder, "main.png"), Png(Color.Red));
                // The second image is listed in oc3_product_image, so the product should end up
                // with two pictures.
                File.WriteAllBytes(Path.Combine(folder, "side.png"), Png(Color.Blue));
                // Descriptions are stored HTML-escaped, as OpenCart keeps them, and language 2 is
                // French. The assertions below expect them decoded, e.g. '&lt;p&gt;Une
                // pelle&lt;/p&gt;' becomes '<p>Une pelle</p>'.
                Site.MySqlSource("oc_test_job", string.Format(OpenCartTables, "oc3_") + $@"
INSERT INTO oc3_manufacturer VALUES ({brand}, 'Marque {_tag}');
INSERT INTO oc3_category VALUES ({parent}, 0), ({child}, {parent});
INSERT INTO oc3_category_description VALUES ({parent}, 2, 'Jardin {_tag}', ''), ({child}, 2, 'Pelles {_tag}', '&lt;b&gt;Pelles&lt;/b&gt;');
INSERT INTO oc3_product VALUES ({product}, 'OC-{_tag}', 'catalog/oc-{_tag}/main.png', 24.99, {brand});
INSERT INTO oc3_product_description VALUES ({product}, 2, 'Pelle {_tag}', '&lt;p&gt;Une pelle&lt;/p&gt;');
INSERT INTO oc3_product_image VALUES ({product}, 'catalog/oc-{_tag}/side.png', 1);
INSERT INTO oc3_product_to_category VALUES ({product}, {child});");
                var admin = Site.SignedIn(Permission.OneTimeImportation);

                // The connection test reports the product count of the detected prefix, here 1
                // under oc3_.
                Assert.Contains("Il y a 1 produits", OpenCart(admin, "oc_test_job", "YOUR_PASSWORD", "cmdTestConnection"));
                // One source product with no local match is counted as new and none as updated.
                Assert.Contains("Nouveaux: 1, mise à jour: 0", OpenCart(admin, "oc_test_job", "YOUR_PASSWORD", "cmdImportProduct"));

                var id = IdOfCode("OC-" + _tag);
                var p = Row("products", id);
                // The OpenCart product_id is kept as IdReference, which is what a later import
                // matches on.
                Assert.Equal(product, (int)p["IdReference"]);
                Assert.Equal(24.99m, (decimal)p["Price"]);
                Assert.Equal("<p>Une pelle</p>", (string)p["DescriptionFr"]);
                // Two pictures: the main image plus the one from oc3_product_image.
                Assert.Equal(2, p["Pictures"].Count());
                var category = Row("category", (int)p["IdCategoryDefault"]);
                // A category stores the OpenCart category_id as its Ref string, with its French
                // name and its decoded description.
                Assert.Equal(new object[] { child.ToString(), "Pelles " + _tag, "<b>Pelles</b>" }, new object[] { (string)category["Ref"], (string)category["TitleFr"], (string)category["DescriptionFr"] });
                // The child's parent_id is turned into IdParent pointing at the imported parent
                // category.
                Assert.Equal("Jardin " + _tag, (string)Row("category", (int)category["IdParent"])["TitleFr"]);
                var brandRow = Row("category", (int)p["IdCategoryBrand"]);
                // The manufacturer becomes a category of type Brand, with its manufacturer_id as
                // Ref.
                Assert.Equal(new object[] { (int)CategoryType.Brand, "Marque " + _tag, brand.ToString() }, new object[] { (int)brandRow["Type"], (string)brandRow["TitleFr"], (string)brandRow["Ref"] });

                // In the shop: the product's page with its brand and picture, the category's listing with the product.
                var productPage = Shop($"/fr/p/{id}/x");
                Assert.Contains("Marque " + _tag, productPage);
                // The picture is served under a .jpg address even though the source file was a
                // PNG.
                Assert.Contains($"/i/{(int)p["PictureId"]}.jpg", productPage);
                Assert.Contains("Pelle " + _tag, Shop($"/fr/c/{(int)p["IdCategoryDefault"]}/x"));
            }
            finally
            {
                // Removes the test's folder, and then the catalog folder only if nothing else is
                // left in it. A catalog folder that existed with other content stays.
                Directory.Delete(folder, true);
                if (!Directory.EnumerateFileSystemEntries(Path.GetDirectoryName(folder)).Any())
                {
                    Directory.Delete(Path.GetDirectoryName(folder));
                }
            }
        }

        /// <summary>
        /// The expected prefix order is oc3_, then oc2_, then oc_, using the first one that has a
        /// product table.
        /// </summary>
        [Fact]
        public void OpenCartTablePrefixIsTheFirstOfOc3Oc2OcHoldingAProductTable()
        {
            var admin = Site.SignedIn(Permission.OneTimeImportation);
            // Builds a product table with that prefix and rows 1..count, so the reported count
            // shows which prefix was chosen.
            string Products(string prefix, int count) => $"CREATE TABLE {prefix}product (product_id int);" +
                string.Concat(Enumerable.Range(1, count).Select(i => $"INSERT INTO {prefix}product VALUES ({i});"));
            string Test(string script)
            {
                Site.MySqlSource("oc_test_prefix", script);
                return OpenCart(admin, "oc_test_prefix", "YOUR_PASSWORD", "cmdTestConnection");
            }

            // Each prefix told apart by its number of products.
            Assert.Contains("Il y a 3 produits", Test(Products("oc_", 3)));
            Assert.Contains("Il y a 2 produits", Test(Products("oc2_", 2)));
            Assert.Contains("Il y a 1 produits", Test(Products("oc3_", 1)));
            // All three prefixes exist, and oc3_ wins with its 1 product.
            Assert.Contains("Il y a 1 produits", Test(Products("oc_", 3) + Products("oc2_", 2) + Products("oc3_", 1)));
            // Without oc3_, oc2_ (2 products) is chosen over oc_ (3 products).
            Assert.Contains("Il y a 2 produits", Test(Products("oc_", 3) + Products("oc2_", 2)));

            // No OpenCart table, a wrong password, a wrong database: the page says so.
            Assert.Contains("Aucune tables trouvé", Test("CREATE TABLE product (product_id int);"));
            // The MySQL error text for a bad password is shown on the page.
            Assert.Contains("Access denied for user 'root'@'localhost'", OpenCart(admin, "oc_test_prefix", "wrong-" + _tag, "cmdTestConnection"));
            // A database name made unique with the tag cannot exist, so the server's
            // unknown-database message must appear.
            Assert.Contains($"Unknown database 'oc_none_{_tag}'", OpenCart(admin, "oc_none_" + _tag, "YOUR_PASSWORD", "cmdTestConnection"));
        }

        [Fact]
        public void OpenCartLanguageOneIsEnglishTwoFrenchAndTitlesAreOnlyFilledWhenEmpty()
        {
            // known is pre-created locally, fresh is new, and both carry description rows in
            // languages 1, 2 and 3.
            int known = _id + 11, fresh = _id + 12, category = _id + 13;
            // The local product already has the same IdReference and Code as the source product
            // known and a French title, but no English title or descriptions.
            var idKnown = Site.Insert("products", JsonConvert.SerializeObject(new { IdReference = known, Code = "OCK-" + _tag, TitleFr = "Titre local " + _tag }));
            Site.MySqlSource("oc_test_lang", string.Format(OpenCartTables, "oc_") + $@"
INSERT INTO oc_category VALUES ({category}, 0);
INSERT INTO oc_category_description VALUES ({category}, 1, 'Tools {_tag}', 'EN'), ({category}, 2, 'Outils {_tag}', 'FR');
INSERT INTO oc_product VALUES ({known}, 'OCK-{_tag}', '', 5, 0), ({fresh}, 'OCN-{_tag}', '', 7, 0);
INSERT INTO oc_product_description VALUES
  ({known}, 1, 'Known', 'Known EN'), ({known}, 2, 'Connu', 'Connu FR'), ({known}, 3, 'Bekannt', 'Bekannt DE'),
  ({fresh}, 1, 'New {_tag}', 'New EN'), ({fresh}, 2, 'Nouveau {_tag}', 'Nouveau FR'), ({fresh}, 3, 'Neu', 'Neu DE');
INSERT INTO oc_product_to_category VALUES ({fresh}, {category});");
            var admin = Site.SignedIn(Permission.OneTimeImportation);

            // The pre-existing product counts as updated and the other one as new.
            Assert.Contains("Nouveaux: 1, mise à jour: 1", OpenCart(admin, "oc_test_lang", "YOUR_PASSWORD", "cmdImportProduct"));

            string[] Texts(JObject o) => new[] { "TitleFr", "TitleEn", "DescriptionFr", "DescriptionEn" }.Select(f => (string)o[f]).ToArray();
            // The existing product keeps its local French title and gets no English title. Its
            // descriptions are taken from language 2 (French) and language 1 (English); the
            // language 3 rows are never used.
            Assert.Equal(new[] { "Titre local " + _tag, null, "Connu FR", "Known EN" }, Texts(Row("products", idKnown)));
            var n = Row("products", IdOfCode("OCN-" + _tag));
            // A new product takes all four texts: language 2 for French fields and language 1 for
            // English fields.
            Assert.Equal(new[] { "Nouveau " + _tag, "New " + _tag, "Nouveau FR", "New EN" }, Texts(n));
            // Categories follow the same mapping, shown here on the default category of the new
            // product.
            Assert.Equal(new[] { "Outils " + _tag, "Tools " + _tag, "FR", "EN" }, Texts(Row("category", (int)n["IdCategoryDefault"])));
        }

        [Fact]
        public void OpenCartProductWithoutImageIsPutInEachOfItsCategories()
        {
            // One product linked to two root categories, with a NULL image.
            int first = _id + 41, second = _id + 42, product = _id + 43;
            Site.MySqlSource("oc_test_categories", string.Format(OpenCartTables, "oc_") + $@"
INSERT INTO oc_category VALUES ({first}, 0), ({second}, 0);
INSERT INTO oc_product VALUES ({product}, 'OCC-{_tag}', NULL, 5, 0);
INSERT INTO oc_product_to_category VALUES ({product}, {first}), ({product}, {second});");

            Assert.Contains("Nouveaux: 1", OpenCart(Site.SignedIn(Permission.OneTimeImportation), "oc_test_categories", "YOUR_PASSWORD", "cmdImportProduct"));
            // Maps each id in IdCategories to its category's Ref, i.e. the source category_id.
            var categories = Row("products", IdOfCode("OCC-" + _tag))["IdCategories"].Select(id => (string)Row("category", (int)id)["Ref"]);
            // Sorted because the order of IdCategories is not part of the rule being tested.
            Assert.Equal(new[] { first.ToString(), second.ToString() }, categories.OrderBy(r => r));
        }

        // 2. MediaWeb: the page imports on each visit, from the fixed database dalvovex.

        private static void OldShopImage(string name, byte[] data) =>
            Assert.Equal(HttpStatusCode.Created, new HttpClient().PutAsync("http://127.0.0.1:8195/catalog/images/" + name, new ByteArrayContent(data)).Result.StatusCode);

        /// <summary>
        /// Opening the page runs the import. The text of the notimported div is returned through
        /// notImported: the match is non-greedy and spans lines, and it is an empty string when the
        /// div is absent.
        /// </summary>
        private static string MediaWeb(out string notImported)
        {
            var page = Site.Text(Site.SignedIn(Permission.OneTimeImportation).GetAsync("/admin/onetime/ImportProductMediaWeb.aspx").Result);
            notImported = Regex.Match(page, "<div class=notimported>(.*?)</div>", RegexOptions.Singleline).Groups[1].Value;
            return page;
        }

        /// <summary>
        /// Raw bytes of a stored image, compared byte for byte with the uploaded PNG.
        /// </summary>
        private static byte[] Image(int id) => (byte[])Site.Scalar("select data from images where id = @id", new SqlParameter("@id", id));

        [Fact]
        public void MediaWebEnrichesTheProductsItFindsWithImageDescriptionAndCategory()
        {
            // model is the value held in products_model, and it should match the local
            // IdReference.
            int model = _id + 21, kitchen = _id + 22, teapots = _id + 23;
            // The local product exists before the import, so the import enriches it rather than
            // creating it.
            var id = Site.Insert("products", JsonConvert.SerializeObject(new { IdReference = model, Code = "MW-" + _tag, TitleFr = "Théière " + _tag, Price = 30m }));
            byte[] picture = Png(Color.Green), categoryPicture = Png(Color.Black);
            // Uploaded under the relative names that products_image and categories_image hold.
            OldShopImage($"p/mw-{_tag}.png", picture);
            OldShopImage($"c-{_tag}.png", categoryPicture);
            // Source product 2 has a model (_id + 29) that no local product uses, so it must be
            // reported as not imported.
            Site.MySqlSource("dalvovex", MediaWebTables + $@"
INSERT INTO categories VALUES ({kitchen}, 'c-{_tag}.png', 0), ({teapots}, NULL, {kitchen});
INSERT INTO categories_description VALUES ({kitchen}, 1, 'Cuisine {_tag}'), ({teapots}, 1, 'Théières {_tag}');
INSERT INTO products VALUES (1, '{model}', 'p/mw-{_tag}.png', 1), (2, '{_id + 29}', '', 1);
INSERT INTO products_description VALUES (1, 1, 'Vieille théière', '<p>En fonte {_tag}</p>'), (2, 1, 'Introuvable {_tag}', 'x');
INSERT INTO products_to_categories VALUES (1, {teapots});");

            // Only the unmatched product's name shows in the notimported block; the matched one
            // does not.
            MediaWeb(out var notImported);
            Assert.Contains("Introuvable " + _tag, notImported);
            Assert.DoesNotContain("Vieille théière", notImported);

            var p = Row("products", id);
            Assert.Equal($"<p>En fonte {_tag}</p>", (string)p["DescriptionFr"]);
            // The downloaded picture is stored unchanged.
            Assert.Equal(picture, Image((int)p["PictureId"]));
            var category = Row("category", (int)p["IdCategoryDefault"]);
            Assert.Equal(new[] { "Théières " + _tag, teapots.ToString() }, new[] { (string)category["TitleFr"], (string)category["Ref"] });
            var parent = Row("category", (int)category["IdParent"]);
            Assert.Equal("Cuisine " + _tag, (string)parent["TitleFr"]);
            // The parent category's image comes from categories_image.
            Assert.Equal(categoryPicture, Image((int)parent["ImageId"]));

            // In the shop: the category's listing holds the product.
            Assert.Contains("Théière " + _tag, Shop($"/fr/c/{(int)p["IdCategoryDefault"]}/x"));
        }

        [Fact]
        public void MediaWebMatchesAnActiveProductsModelReadAsANumberToIdReference()
        {
            int model = _id + 31;
            // The four local products cover a padded model, a product that already has a picture,
            // a product whose old image is missing, and a product whose source is inactive.
            var padded = Site.Insert("products", JsonConvert.SerializeObject(new { IdReference = model, TitleFr = "Zéros " + _tag }));
            var pictured = Site.Insert("products", JsonConvert.SerializeObject(new { IdReference = model + 1, TitleFr = "Photo " + _tag, PictureId = 1, DescriptionFr = "Locale" }));
            var missing = Site.Insert("products", JsonConvert.SerializeObject(new { IdReference = model + 2, TitleFr = "Sans image " + _tag }));
            var inactive = Site.Insert("products", JsonConvert.SerializeObject(new { IdReference = model + 3, TitleFr = "Inactif " + _tag }));
            // '00{model}' and ' {model + 2}' still read as numbers, 'MW{model}' does not, and row
            // 5 has products_status 0.
            Site.MySqlSource("dalvovex", MediaWebTables + $@"
INSERT INTO products VALUES (1, '00{model}', '', 1), (2, '{model + 1}', 'x.png', 1), (3, ' {model + 2}', 'absent-{_tag}.png', 1),
  (4, 'MW{model}', '', 1), (5, '{model + 3}', '', 0);
INSERT INTO products_description VALUES (1, 1, 'a', 'Zéros ancien'), (2, 1, 'b', 'Photo ancienne'), (3, 1, 'c', 'Sans image ancien'),
  (4, 1, 'Non numérique {_tag}', 'd'), (5, 1, 'Inactif {_tag}', 'e');");

            var page = MediaWeb(out var notImported);
            // Collects every run of text without angle brackets that ends with a space and the
            // tag. Single then proves the non-numeric product is the only tagged entry: the
            // inactive one is neither imported nor listed.
            Assert.Equal("Non numérique " + _tag, Regex.Matches(notImported, "([^<>]*) " + _tag).Cast<Match>().Single().Value);
            Assert.Contains("Page d'image", page); // the product found without an image
            // Leading zeros are ignored, so model 00N matches IdReference N and the description is
            // copied.
            Assert.Equal("Zéros ancien", (string)Row("products", padded)["DescriptionFr"]);
            // A product with a picture is left alone; one whose image the old shop lacks (404) gets its text.
            Assert.Equal("Locale", (string)Row("products", pictured)["DescriptionFr"]);
            var m = Row("products", missing);
            // The missing image leaves PictureId at 0 while the description is still filled.
            Assert.Equal(new object[] { "Sans image ancien", 0 }, new object[] { (string)m["DescriptionFr"], (int)m["PictureId"] });
            // A product whose source row has status 0 gets no description.
            Assert.Null((string)Row("products", inactive)["DescriptionFr"]);
        }
    }
}
