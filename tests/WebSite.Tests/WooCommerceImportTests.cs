using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblelor.Import;
using Pos.Shared;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>admin/onetime/import-woocommerce.aspx on a WordPress/WooCommerce database that each test loads in MariaDB.</summary>
    public class WooCommerceImportTests
    {
        private const string Page = "/admin/onetime/import-woocommerce.aspx";
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>Post and term ids of this test: products are found by their WooCommerce id among those of other imports.</summary>
        private readonly long _id = 1000000000L + new Random().Next(0, 1000000) * 1000L;

        private string Database => "woo_" + _tag;

        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        /// <summary>The page's messages after the click, with the form filled (root and the password MariaDB takes unless told).</summary>
        private string Click(HttpClient client, string button, string prefix = "wp_", string database = null, string password = "YOUR_PASSWORD") =>
            Site.Text(WebForm.Post(client, Page, new Dictionary<string, string>
            {
                ["txtDbName"] = database ?? Database, ["txtDbUsername"] = "root", ["txtDebPassword"] = password, ["txtWordPressPrefix"] = prefix,
            }, button));

        /// <summary>The WordPress tables (columns the page reads), with the prefix, WPML's table when wpml, and the rows given.</summary>
        private static string Tables(string p, bool wpml, string rows) =>
            $"CREATE TABLE {p}posts (ID bigint PRIMARY KEY, post_date datetime, post_title text, post_content longtext, post_excerpt text, guid varchar(255), post_type varchar(20), post_status varchar(20), post_parent bigint DEFAULT 0);\n" +
            $"CREATE TABLE {p}postmeta (meta_id bigint AUTO_INCREMENT PRIMARY KEY, post_id bigint, meta_key varchar(255), meta_value longtext);\n" +
            (wpml ? $"CREATE TABLE {p}icl_translations (element_type varchar(60), element_id bigint, trid bigint, language_code varchar(7));\n" : "") +
            $"CREATE TABLE {p}terms (term_id bigint PRIMARY KEY, name varchar(200));\n" +
            $"CREATE TABLE {p}term_taxonomy (term_taxonomy_id bigint PRIMARY KEY, term_id bigint, taxonomy varchar(32), description longtext, parent bigint DEFAULT 0);\n" +
            $"CREATE TABLE {p}term_relationships (object_id bigint, term_taxonomy_id bigint);\n" +
            $"CREATE TABLE {p}users (ID bigint PRIMARY KEY, user_email varchar(100), user_pass varchar(255), user_registered datetime);\n" +
            $"CREATE TABLE {p}usermeta (user_id bigint, meta_key varchar(255), meta_value longtext);\n" + rows;

        private string Post(long id, string title, string type = "product", string status = "publish", long parent = 0, string excerpt = "", string guid = null) =>
            $"INSERT INTO wp_posts VALUES ({_id + id}, '2024-03-01 10:00:00', '{title}', '<p>{title}</p>', '{excerpt}', '{guid ?? "http://boutique.example/?p=" + (_id + id)}', '{type}', '{status}', {(parent == 0 ? 0 : _id + parent)});\n";

        private string Meta(long id, string key, string value) => $"INSERT INTO wp_postmeta (post_id, meta_key, meta_value) VALUES ({_id + id}, '{key}', '{value}');\n";

        private static List<JObject> Rows(string table, Func<JObject, bool> where) => ImportTests.Rows(table).Where(where).ToList();

        private JObject Product(long id) => Rows("products", p => (long?)p["IdReference"] == _id + id).SingleOrDefault();

        private static JObject Category(int id) => Rows("category", c => (int)c["Id"] == id).Single();

        private static string ValueOf(JObject product, string attribute)
        {
            var a = Rows("attributs", x => (string)x["NameFr"] == attribute).Single();
            var ids = product["AttributeValues"][(string)a["Id"]].Values<int>();
            return string.Join(",", a["Values"].Where(v => ids.Contains((int)v["Id"])).Select(v => (string)v["TitleFr"]));
        }

        // ---------- the three jobs ----------

        [Fact]
        public void ConnectionTestCountsThePostsOrGivesTheServersMessage()
        {
            Site.MySqlSource(Database, Tables("wp_", true, Post(1, "Un") + Post(2, "Deux", "attachment")));
            var admin = Site.SignedIn(Permission.OneTimeImportation);
            Assert.Contains("Il y a 2 entré dans la table wp_posts", Click(admin, "cmdTestConnection"));
            Assert.Contains("Access denied for user 'root'@'localhost'", Click(admin, "cmdTestConnection", password: "mauvais"));
            Assert.Contains($"Unknown database 'nulle_{_tag}'", Click(admin, "cmdTestConnection", database: "nulle_" + _tag));
        }

        [Fact]
        public void ProductImportBringsImagesCategoriesAttributesVariationsAndStock()
        {
            var folder = Path.Combine(Site.Root, "src", "wp-content", "uploads", "woo-" + _tag);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "chandail.png"), Png);
            File.WriteAllBytes(Path.Combine(folder, "tasse.png"), Png);
            string url(string file) => $"http://boutique.example/wp-content/uploads/woo-{_tag}/{file}";
            var attributes = $"a:2:{{s:2:\"pa\";a:3:{{s:4:\"name\";s:12:\"pa_c{_tag}\";s:5:\"value\";s:0:\"\";s:12:\"is_variation\";i:1;}}s:1:\"m\";a:3:{{s:4:\"name\";s:9:\"m{_tag}\";s:5:\"value\";s:5:\"Laine\";s:12:\"is_variation\";i:0;}}}}";
            var t = _id + 200;
            var rows = Post(1, "Chandail", excerpt: "Chandail chaud") + Post(3, "Tasse") + Post(4, "Brouillon", status: "draft")
                + Post(11, "c", "attachment", "inherit", 1, guid: url("chandail.png")) + Post(12, "t", "attachment", "inherit", 3, guid: url("tasse.png"))
                + Post(21, "Chandail - Rouge", "product_variation", parent: 1) + Post(22, "Chandail - Bleu", "product_variation", parent: 1)
                + $"INSERT INTO wp_icl_translations VALUES ('post_product', {_id + 1}, {_id}, 'fr'), ('post_product', {_id + 3}, {_id + 3}, 'fr');\n"
                + Meta(1, "_thumbnail_id", (_id + 11).ToString()) + Meta(1, "_tax_class", "tps-seulement") + Meta(1, "_product_attributes", attributes)
                + Meta(21, "_sku", "R" + _tag) + Meta(21, "_stock", "4") + Meta(21, "_regular_price", "59.99") + Meta(21, $"attribute_pa_c{_tag}", "rouge")
                + Meta(22, "_sku", "B" + _tag) + Meta(22, "_stock", "2") + Meta(22, "_regular_price", "61.50") + Meta(22, "_sale_price", "49") + Meta(22, $"attribute_pa_c{_tag}", "bleu")
                + Meta(3, "_sku", "T" + _tag) + Meta(3, "_regular_price", "12") + Meta(3, "_stock", "7") + Meta(3, "_thumbnail_id", (_id + 12).ToString())
                + $"INSERT INTO wp_terms VALUES ({t + 1}, 'Vêtements {_tag}'), ({t + 2}, 'Chandails'), ({t + 3}, 'Rouge'), ({t + 4}, 'Bleu');\n"
                + $"INSERT INTO wp_term_taxonomy VALUES ({t + 1}, {t + 1}, 'product_cat', '', 0), ({t + 2}, {t + 2}, 'product_cat', '', {t + 1}), ({t + 3}, {t + 3}, 'pa_c{_tag}', '', 0), ({t + 4}, {t + 4}, 'pa_c{_tag}', '', 0);\n"
                + $"INSERT INTO wp_term_relationships VALUES ({_id + 1}, {t + 2}), ({_id + 1}, {t + 3}), ({_id + 1}, {t + 4}), ({_id + 3}, {t + 1});\n";
            Site.MySqlSource(Database, Tables("wp_", true, rows));
            try
            {
                Click(Site.SignedIn(Permission.OneTimeImportation), "cmdImportProduct");

                // The product with variations is saved as its variations: clones with their own code, price, stock and value.
                Assert.Null(Product(1));
                Assert.Null(Product(4));
                JObject red = Product(21), blue = Product(22), cup = Product(3);
                Assert.Equal(new[] { "R" + _tag, "Chandail", "Chandail chaud", "T" }, new[] { red["Code"], red["TitleFr"], red["DescriptionFr"], red["TaxCode"] }.Select(v => (string)v));
                Assert.Equal(new[] { 59.99m, 0m, 4m }, new[] { (decimal)red["Price"], (decimal)red["PriceLiquidation"], red["Inventories"].Children<JProperty>().Sum(i => (decimal)i.Value["Qty"]) });
                Assert.Equal(new[] { 61.50m, 49m, 2m }, new[] { (decimal)blue["Price"], (decimal)blue["PriceLiquidation"], blue["Inventories"].Children<JProperty>().Sum(i => (decimal)i.Value["Qty"]) });
                Assert.Equal(new[] { "Rouge", "Bleu" }, new[] { ValueOf(red, "c" + _tag), ValueOf(blue, "c" + _tag) });
                Assert.Equal("Laine", ValueOf(red, "m" + _tag));
                Assert.NotEqual(0, (int)red["PictureId"]);
                Assert.Equal((int)red["PictureId"], (int)blue["PictureId"]);

                // The product goes in its term's category, created under its parent's; a top-level one under the import's root.
                var sweaters = Category((int)red["IdCategoryDefault"]);
                var clothes = Category((int)sweaters["IdParent"]);
                Assert.Equal(new[] { (t + 2).ToString(), "Vêtements " + _tag, (t + 1).ToString(), "ImportWoocommerce" },
                    new[] { (string)sweaters["Ref"], (string)clothes["TitleFr"], (string)clothes["Ref"], (string)Category((int)clothes["IdParent"])["Ref"] });
                Assert.Equal((int)clothes["Id"], (int)cup["IdCategoryDefault"]);
                Assert.NotEqual(0, (int)cup["PictureId"]);

                var page = Site.Text(Site.Client().GetAsync($"/fr/p/{cup["Id"]}/tasse").Result);
                Assert.Contains("T" + _tag, page);
                Assert.Contains("$12.00", page);
                Assert.Contains("En inventaire", page);

                // Run again with one more image: the product has the shop's two pictures, none twice.
                Site.MySqlSource(Database, Tables("wp_", true, rows + Post(13, "t", "attachment", "inherit", 3, guid: url("chandail.png"))));
                Click(Site.SignedIn(Permission.OneTimeImportation), "cmdImportProduct");
                Assert.Equal(2, Product(3)["Pictures"].Count());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CustomerImportCreatesUsersAndUpdatesThoseKnownByEmailInAnyCase()
        {
            var known = Site.Insert("customer", JsonConvert.SerializeObject(new { Email = $"marie.{_tag}@example.com", FirstName = "Ancien" }));
            Site.MySqlSource(Database, Tables("wp_", true,
                $"INSERT INTO wp_users VALUES (1, 'Marie.{_tag}@Example.COM', '$P$Bmarie', '2023-05-06 07:08:09'), (2, 'jean.{_tag}@example.com', '$P$Bjean', '2023-06-07 08:09:10');\n" +
                "INSERT INTO wp_usermeta VALUES (1, 'first_name', 'Marie'), (1, 'billing_phone', '418-555-0101'), (1, 'billing_state', 'QC'), " +
                "(2, 'billing_first_name', 'Jean'), (2, 'last_name', 'Roy'), (2, 'billing_last_name', 'Facture'), (2, 'billing_city', 'Lévis'), (2, 'billing_postcode', 'G6V 1A1');\n"));

            Assert.Contains("Création de 2 client. (1 déjà présent)", Click(Site.SignedIn(Permission.OneTimeImportation), "cmdImportCustomer"));

            var marie = Rows("customer", c => string.Equals((string)c["Email"], $"marie.{_tag}@example.com", StringComparison.OrdinalIgnoreCase)).Single();
            Assert.Equal(known, (int)marie["Id"]);
            Assert.Equal(new[] { "Marie", "418-555-0101", "QC" }, new[] { (string)marie["FirstName"], (string)marie["Phone"], (string)marie["ProvinceCode"] });
            var jean = Rows("customer", c => (string)c["Email"] == $"jean.{_tag}@example.com").Single();
            Assert.Equal(new[] { "Jean", "Roy", "Lévis", "G6V 1A1", "$P$Bjean" }, new[] { "FirstName", "LastName", "City", "PostalCode", "Password" }.Select(k => (string)jean[k]));
            Assert.Equal(new DateTime(2023, 6, 7, 8, 9, 10), (DateTime)jean["DateCreated"]);
        }

        // ---------- the rules they rest on ----------

        [Fact]
        public void ThePrefixKeepsOnlyLettersDigitsAndUnderscoreAndIsWpWhenEmpty()
        {
            var prefix = "s" + _tag + "_";
            Site.MySqlSource(Database, Tables(prefix, false, $"INSERT INTO {prefix}posts (ID) VALUES (1), (2), (3);\n"));
            var admin = Site.SignedIn(Permission.OneTimeImportation);
            Assert.Contains($"Il y a 3 entré dans la table {prefix}posts", Click(admin, "cmdTestConnection", $"s-{_tag} _'; --"));
            Assert.Contains($"Table '{Database}.wp_posts' doesn't exist", Click(admin, "cmdTestConnection", ""));
        }

        [Fact]
        public void TranslationsGiveTheEnglishOfTheFrenchPostOfTheirGroupAndWithoutThemAllPostsAreFrench()
        {
            var translations = $"INSERT INTO wp_icl_translations VALUES ('post_product', {_id + 1}, {_id + 1}, 'fr'), ('post_product', {_id + 2}, {_id + 1}, 'en'), ('post_product', {_id + 3}, {_id + 3}, 'fr');\n";
            var posts = Post(1, "Tasse", excerpt: "Tasse en grès") + Post(2, "Mug", excerpt: "Stoneware mug") + Post(3, "Bol") + Meta(1, "_sku", "T" + _tag);
            var admin = Site.SignedIn(Permission.OneTimeImportation);

            Site.MySqlSource(Database, Tables("wp_", true, posts + translations));
            Click(admin, "cmdImportProduct");
            var cup = Product(1);
            Assert.Equal(new[] { "T" + _tag, "Tasse", "Tasse en grès", "Mug", "Stoneware mug" }, new[] { "Code", "TitleFr", "DescriptionFr", "TitleEn", "DescriptionEn" }.Select(k => (string)cup[k]));
            Assert.Null(Product(2));
            Assert.Null((string)Product(3)["TitleEn"]);
            Assert.Equal("<p>Bol</p>", (string)Product(3)["DescriptionFr"]); // no excerpt: the content

            // Without WPML's table, the English post is a product of its own, in French.
            Site.MySqlSource(Database, Tables("wp_", false, posts.Replace("Tasse", "Tasse 2")));
            Click(admin, "cmdImportProduct");
            Assert.Equal(new[] { "Tasse 2", "Mug" }, new[] { Product(1), Product(2) }.Select(p => (string)p["TitleFr"]));
            Assert.Null((string)Product(2)["TitleEn"]);
        }

        [Fact]
        public void ProductAttributesMetaIsReadFromPhpSerializedArrays()
        {
            // String lengths count bytes (UTF-8), as PHP writes them.
            var attribs = ProductAttribWooCommerce.MetaValueToAttrib(
                "a:2:{s:7:\"matiere\";a:4:{s:4:\"name\";s:8:\"Matière\";s:5:\"value\";s:12:\"Laine | Soie\";s:8:\"position\";i:0;s:12:\"is_variation\";i:0;}" +
                "s:10:\"pa_couleur\";a:3:{s:4:\"name\";s:10:\"pa_couleur\";s:5:\"value\";s:0:\"\";s:12:\"is_variation\";i:1;}}");
            Assert.Equal(new[] { "Matière|Laine | Soie|False", "pa_couleur||True" }, attribs.Select(a => $"{a.AttribName}|{a.AttribValue}|{a.IsVariation}"));
            Assert.Empty(ProductAttribWooCommerce.MetaValueToAttrib("a:0:{}"));
            Assert.Null(ProductAttribWooCommerce.MetaValueToAttrib("s:5:\"Laine\";"));
            Assert.Null(ProductAttribWooCommerce.MetaValueToAttrib("a:1:{s:1:\"m\";a:1:{s:4:\"name\";s:40:\"Mat"));
        }
    }
}
