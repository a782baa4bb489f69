/*
 * Integration tests that drive the running web site over HTTP and read or write its SQL database
 * directly. They cover duplicate products, goods received from suppliers, inventory audit and
 * repair, recount mode, image sync, the recycle bin, fixing one order line, redirects, export and
 * the copy page. Each test builds its own rows with NewStore, NewProduct and Save, and tags every
 * name with a random tag so it can find them among shared data. Pages are fetched through clients
 * signed in with one permission. Results are checked in the returned HTML or JSON, or read back
 * from the stored JSON with Data. Dispose overwrites only the stores; products and transactions
 * stay in the database.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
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
    /// <summary>The admin's product and inventory tools (issue 11), on products, stores and transactions that the test makes.</summary>
    public class InventoryToolsTests : IDisposable
    {
        /// <summary>
        /// Ids of the stores this test made, so Dispose can overwrite them. xUnit builds a new
        /// instance per test, so the list holds one test's stores.
        /// </summary>
        private readonly List<int> _stores = new List<int>();
        /// <summary>
        /// Eight hex characters of a new Guid, added to names, codes and titles so assertions match
        /// only this test's rows in shared tables and page output.
        /// </summary>
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Midnight two days ago. Tests add hours to it so their transactions fall on one past day,
        /// the day the goods-received query uses as both from and to.
        /// </summary>
        private static readonly DateTime Day = DateTime.Today.AddDays(-2);

        private int NewStore(string name)
        {
            var id = Site.Insert("stores", JsonConvert.SerializeObject(new Store { Name = name + " " + _tag, Enable = true }));
            _stores.Add(id);
            return id;
        }

        /// <summary>The test's stores are disabled at its end, so that the other tests see the stores they expect.</summary>
        public void Dispose()
        {
            foreach (var id in _stores)
            {
                // Replaces the whole data JSON with a Store that has only a name, and Enable is
                // not set as it is in NewStore. No row is deleted.
                Site.Scalar("update stores set data = @d where id = @id", new SqlParameter("@id", id),
                    new SqlParameter("@d", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Store { Name = "fermé " + _tag }))));
            }
        }

        private int NewProduct(string title, object fields = null)
        {
            // Defaults: a random code starting with I, price 10 and material cost 4. The
            // goods-received and export tests rely on the cost of 4.
            var json = JObject.FromObject(new { Code = "I" + Guid.NewGuid().ToString("N").Substring(0, 8), TitleFr = title, Price = 10m, CostMaterial = 4m });
            if (fields != null)
            {
                // Caller fields are merged over the defaults, so Code can be overridden, and
                // BarCode, Status, Inventories or IdCategoryBrand can be added.
                json.Merge(JObject.FromObject(fields));
            }
            // Read after the merge, so an overriding code is the one written to the column.
            var code = (string)json["Code"];
            var id = Site.Insert("products", json.ToString());
            // The code column is set apart from the JSON. The case-insensitive code grouping and
            // the undelete check read products through it.
            Site.Scalar("update products set code = @c where id = @id", new SqlParameter("@c", code), new SqlParameter("@id", id));
            return id;
        }

        /// <summary>
        /// The table name is put into the SQL text as-is. Here it is only ever one of the fixed
        /// table names in this file.
        /// </summary>
        private static JObject Data(string table, int id) =>
            JObject.Parse(Encoding.UTF8.GetString((byte[])Site.Scalar($"select data from {table} where id = @id", new SqlParameter("@id", id))));

        /// <summary>Saves a transaction as the point of sale does ([Order] and OrderLine, with each line's inventory before it); returns the ids of its lines.</summary>
        private static int[] Save(TransactionType type, int idStore, DateTime date, params (int IdProduct, decimal Qty, decimal InvBefore)[] lines)
        {
            // The order row keeps only type, store and date in its JSON. Quantities live in the
            // OrderLine rows inserted after it.
            var t = new Transaction { Type = type, IdStore = idStore, DateCreated = date };
            // SCOPE_IDENTITY in the same batch returns the new identity as a decimal, hence
            // Convert.ToInt32.
            var id = Convert.ToInt32(Site.Scalar("insert into [Order] (type, idStore, idPos, DateCreated, data) values (@type, @s, 0, @d, @data); select SCOPE_IDENTITY()",
                new SqlParameter("@type", (int)type), new SqlParameter("@s", idStore), new SqlParameter("@d", date),
                new SqlParameter("@data", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(t)))));
            // Qty is taken from inventory, so restocks and purchase orders pass negative
            // quantities to add stock. ToArray makes the lazy Select run the inserts now, not
            // never.
            return lines.Select(l => Convert.ToInt32(Site.Scalar(
                "insert into OrderLine (idOrder, idProduct, Qty, SubTotal, InvBefore, data) values (@o, @p, @q, 0, @inv, @data); select SCOPE_IDENTITY()",
                new SqlParameter("@o", id), new SqlParameter("@p", l.IdProduct), new SqlParameter("@q", l.Qty), new SqlParameter("@inv", l.InvBefore),
                new SqlParameter("@data", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new TransactionLine { IdProduct = l.IdProduct, Qty = l.Qty })))))).ToArray();
        }

        private static string Html(HttpClient client, string path)
        {
            // Blocks on the async call. Any status other than 200, such as a redirect to login,
            // fails the test here.
            var response = client.GetAsync(path).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Reads back the InvBefore column, the value the audit fix and fix-inventory-invoice
        /// rewrite.
        /// </summary>
        private static decimal InvBefore(int idOrderLine) =>
            Convert.ToDecimal(Site.Scalar("select InvBefore from OrderLine where id = @id", new SqlParameter("@id", idOrderLine)));

        // 1. Duplicate products

        [Fact]
        public void DuplicatesPageGroupsTheActiveProductsThatShareABarcode()
        {
            // One barcode shared by two active products, which the page must show as one group.
            var barcode = "B" + _tag;
            var first = NewProduct("Balle " + _tag, new { BarCode = barcode });
            var second = NewProduct("Ballon " + _tag, new { BarCode = barcode });
            var client = Site.SignedIn(Permission.ProductAdd);

            var html = Html(client, "/admin/BarCodeDupliquer.aspx");

            // Starts at this barcode's heading. If the heading is missing, IndexOf gives -1 and
            // Substring throws, which fails the test.
            var group = html.Substring(html.IndexOf("<h2>Code à barre: " + barcode + "</h2>", StringComparison.Ordinal));
            // Cut at the group's own table end, so both products must be in this group and not
            // just somewhere on the page.
            group = group.Substring(0, group.IndexOf("</table>", StringComparison.Ordinal));
            Assert.Contains("#" + first + "<br>Balle " + _tag, group);
            Assert.Contains("#" + second + "<br>Ballon " + _tag, group);
            // A client with only ReportSales is sent to login, so the page needs ProductAdd.
            Assert.StartsWith("/admin/Login.aspx", Site.SignedIn(Permission.ReportSales).GetAsync("/admin/BarCodeDupliquer.aspx").Result.Headers.Location.ToString());
        }

        [Fact]
        public void DuplicateGroupingIgnoresCaseLeavesOutDisabledProductsAndTitleGroupsOfFiveOrMore()
        {
            var code = "C" + _tag;
            // The codes differ only in case, so grouping by code must ignore case to put a and b
            // together.
            var a = NewProduct("A " + _tag, new { Code = code.ToLower() });
            var b = NewProduct("B " + _tag, new { Code = code.ToUpper() });
            // Same code as b but disabled. It must be absent from the whole page, not just from
            // this group.
            var disabled = NewProduct("C " + _tag, new { Code = code.ToUpper(), Status = ProductStatus.Disabled });
            // Two products share one title and must form a title group. The five sharing another
            // title must not appear, as the assertion at the end of the test shows.
            var pair = Enumerable.Range(0, 2).Select(i => NewProduct("Paire " + _tag)).ToList();
            var five = Enumerable.Range(0, 5).Select(i => NewProduct("Cinq " + _tag)).ToList();
            var client = Site.SignedIn(Permission.ProductAdd);

            var byCode = Html(client, "/admin/BarCodeDupliquer.aspx?by=code");
            // The heading may show either casing of the code, so the search ignores case.
            var at = byCode.IndexOf("<h2>Code: " + code, StringComparison.OrdinalIgnoreCase);
            Assert.True(at >= 0, "group of the code");
            var group = byCode.Substring(at, byCode.IndexOf("</table>", at, StringComparison.Ordinal) - at);
            Assert.Contains("#" + a + "<br>", group);
            Assert.Contains("#" + b + "<br>", group);
            Assert.DoesNotContain("#" + disabled + "<br>", byCode);

            var byTitle = Html(client, "/admin/BarCodeDupliquer.aspx?by=title");
            Assert.Contains("<h2>Titre: Paire " + _tag + "</h2>", byTitle);
            Assert.DoesNotContain("Cinq " + _tag, byTitle);
        }

        // 2. Goods received from suppliers

        [Fact]
        public void GoodsReceivedGivesTheQuantitiesAndCostOfTheBrandsProducts()
        {
            var store = NewStore("Réception");
            // A brand category. Only products linked to it through IdCategoryBrand count in the
            // report.
            var brand = Site.Insert("category", JsonConvert.SerializeObject(new { TitleFr = "Marque " + _tag, Type = WebSite.CategoryType.Brand }));
            var top = NewProduct("Toupie " + _tag, new { IdCategoryBrand = brand });
            var other = NewProduct("Yoyo " + _tag);
            // Other has no brand and must be left out. Top receives 5 here.
            Save(TransactionType.PurchaseOrder, store, Day.AddHours(10), (top, -5, 0), (other, -3, 0));
            // Top receives 1 more, so QtyReceived is 5 + 1 = 6 and Total is 6 × cost 4 = 24.
            Save(TransactionType.PurchaseOrder, store, Day.AddHours(11), (top, -1, 5));
            var client = Site.SignedIn(Permission.ReportInventory);

            // The page only embeds the API address and a heading. The rows come from the API call
            // below.
            var page = Html(client, $"/admin/ProductsReceivedFromSupplierPage.aspx?idBrand={brand}&from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}");
            Assert.Contains($"Product commander Marque {_tag} du {Day:yyyy-MM-dd} au ", page);
            Assert.Contains("/Api/ProductsReceivedFromSupplier", page);

            var rows = JArray.Parse(Html(client, $"/Api/ProductsReceivedFromSupplier?idBrand={brand}&from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}"));
            // Single fails if other or a second row for top appears.
            var row = (JObject)rows.Single();
            Assert.Equal("Toupie " + _tag, (string)row["Title"]);
            Assert.Equal("Marque " + _tag, (string)row["Brand"]);
            Assert.Equal(new[] { 6m, 24m, 4m }, new[] { "QtyReceived", "Total", "Cost" }.Select(k => (decimal)row[k]));
        }

        // 3. Inventory audit

        [Fact]
        public void AuditShowsALineWhoseInventoryBeforeIsWrongAndFixRepairsIt()
        {
            // Angle brackets in the store and product names check that the audit page encodes them
            // as &lt; and &gt;.
            var store = NewStore("Audit <Est>");
            // The stored inventory of 8 is right after the sales below, so only the order line is
            // wrong.
            var product = NewProduct("Cerf-volant <2 m> " + _tag, new { Inventories = new Dictionary<int, object> { [store] = new { Qty = 8 } } });
            // Replay: the restock brings 0 to 10, the sale of 2 correctly records 10 and leaves 8,
            // and the last sale records 9 where 8 is computed.
            Save(TransactionType.Restock, store, Day.AddHours(9), (product, -10, 0));
            Save(TransactionType.Sales, store, Day.AddHours(10), (product, 2, 10));
            var wrong = Save(TransactionType.Sales, store, Day.AddHours(11), (product, 1, 9))[0];
            var client = Site.SignedIn(Permission.ReportSales, store);

            var html = Html(client, "/admin/InventoryProblems.aspx?id=" + product);
            Assert.Contains("<h3>Audit &lt;Est&gt; " + _tag + "</h3>", html);
            Assert.Contains("Cerf-volant &lt;2 m&gt; " + _tag + "</h2>", html);
            // The wrong line shows the database value 9 marked as an error, with the computed 8 in
            // brackets.
            Assert.Contains("<span class=err alt='qté DB'>9</span> <span alt='qté calculé'>(8)</span>", html);
            // The per-line fix button carries the line id and the computed value 8.
            Assert.Contains($"onclick='fix({wrong}, 8", html);

            // Fixing by product rewrites the line's InvBefore to 8 and the stored quantity to 8 −
            // 1 = 7.
            Html(client, "/admin/InventoryProblems.aspx?fix=" + product);
            Assert.Equal(8m, InvBefore(wrong));
            Assert.Equal(7m, (decimal)Data("products", product)["Inventories"][store.ToString()]["Qty"]);
        }

        [Fact]
        public void AuditReplaysTheInventorySkippingCountsAndReturnsTakenAndFlagsTheStoredInventory()
        {
            var store = NewStore("Relecture");
            // The stored quantity 5 disagrees with the computed 6, so the product is flagged.
            var product = NewProduct("Casse-tête " + _tag, new { Inventories = new Dictionary<int, object> { [store] = new { Qty = 5 } } });
            Save(TransactionType.Restock, store, Day.AddHours(9), (product, -10, 0));
            // A return taken with an odd InvBefore. The replay skips it, so the value never shows
            // and the 3 is not counted.
            Save(TransactionType.ReturnTaken, store, Day.AddHours(10), (product, 3, 987.654m));
            // An inventory count shows with blank before and after cells and leaves the running
            // total at 10.
            Save(TransactionType.Inventory, store, Day.AddHours(11), (product, 0, 10));
            Save(TransactionType.Sales, store, Day.AddHours(12), (product, 4, 10));
            var client = Site.SignedIn(Permission.ReportSales, store);

            var html = Html(client, "/admin/InventoryProblems.aspx?id=" + product);

            // The restock of −10 is shown as +10, from 0 to 10.
            Assert.Contains("<td>réception</td><td>0</td><td>10</td><td>10</td>", html);
            Assert.Contains("<td>inventaire</td><td></td><td>0</td><td></td>", html);
            // The sale of 4 is shown as −4, from 10 to 6.
            Assert.Contains("<td>vente</td><td>10</td><td>-4</td><td>6</td>", html);
            Assert.DoesNotContain("987.654", html);
            // The product-wide fix link comes before the stored 5, which is marked as an error
            // against the computed (6).
            Assert.Contains($"<a href=?fix={product}>fix</a></td><td><span class=err alt='qté DB'>5</span> <span alt='qté calculé'>(6)</span></td>", html);
        }

        // 4. Inventory recount

        [Fact]
        public void RecountStartsTheInventoryModeOfTheStoreAndClearsItsCountedQuantities()
        {
            var store = NewStore("Recompte");
            // A second enabled store, which is not selected.
            NewStore("Autre");
            // The counted front and back quantities are set so their clearing can be seen.
            var product = NewProduct("Dé " + _tag, new { Inventories = new Dictionary<int, object> { [store] = new { Qty = 5, QtyFrontStore = 3, QtyBackStore = 2 } } });
            var client = Site.SignedIn(Permission.InventoryRecount);

            // Posts the form with the chosen store, pressing the start button.
            var response = WebForm.Post(client, "/admin/InventoryRecount.aspx", new Dictionary<string, string> { ["lstInventoryModeStoreStart"] = store.ToString() }, "cmdInventaireStart");

            var html = Site.Text(response);
            Assert.Contains("produits mis en mode inventaire", html);
            Assert.Contains($"Recompte {_tag} est en présentement en mode inventaire", html);
            Assert.Contains("InventoryRecountMonitoring.aspx?idStore=" + store, html);
            var inventory = Data("products", product)["Inventories"][store.ToString()];
            // Qty keeps 5 while QtyFrontStore and QtyBackStore are reset to 0.
            Assert.Equal(new[] { 5m, 0m, 0m }, new[] { "Qty", "QtyFrontStore", "QtyBackStore" }.Select(k => (decimal)inventory[k]));
            // The InventoryModeStores setting, a comma-separated list, must include the store.
            Assert.Contains(store, Util.ParseHash((string)Site.Scalar("select value from settings where [key] = 'InventoryModeStores'"), ","));
        }

        // 5. Image sync

        [Fact]
        public void ImageSyncSendsTheImagesToTheHostWithItsProgressOnTheWebSocketAndIsStoppedAndReset()
        {
            var images = new[] { "image-a-" + _tag, "image-b-" + _tag };
            // Each image row's data is just a string, which lets the host's copy be compared as
            // text.
            var ids = images.Select(i => Site.Insert("images", i)).ToArray();
            var client = Site.SignedIn(Permission.ProductAdd);
            var messages = new List<string>();
            // The socket connects before the sync starts so progress messages are not missed.
            using (var socket = new WebSocketSharp.WebSocket("ws://127.0.0.1:8181/ws"))
            {
                socket.OnMessage += (s, e) => { lock (messages) messages.Add(e.Data); };
                socket.Connect();

                // Start answers "true" only when it begins a run. It is retried up to 30 times,
                // one second apart.
                for (var i = 0; i < 30 && Html(client, "/admin/api/images-sync/start") != "true"; i++)
                {
                    Thread.Sleep(1000); // a sync begun by someone else is running
                }
                JObject status = null;
                // Polls up to 120 × 0.5 s = 60 s, until the sync has stopped and both images have
                // a DateSync.
                for (var i = 0; i < 120; i++)
                {
                    status = JObject.Parse(Html(client, "/admin/api/images-sync/status"));
                    if (!(bool)status["IsRunning"] && ids.All(id => Site.Scalar("select DateSync from images where id = @id", new SqlParameter("@id", id)) is DateTime)) break;
                    Thread.Sleep(500);
                }
                Assert.Equal("SyncImagesStatus", (string)status["Type"]);
                // Counts cover the whole images table, since the sync sends every image and not
                // only these two.
                Assert.Equal(Site.Count("select count(*) from images"), (int)status["NbImages"]);
                Assert.Equal(Site.Count("select count(*) from images where DateSync is not null"), (int)status["NbImagesSynced"]);
                lock (messages)
                {
                    // Some message reports progress on the second image as "#id...".
                    Assert.Contains(messages, m => m.Contains("\"Type\":\"SyncImagesStatus\"") && m.Contains("\"Msg\":\"#" + ids[1] + "...\""));
                }
            }
            using (var host = new HttpClient())
            {
                for (var i = 0; i < ids.Length; i++)
                {
                    // The image host must return each image's content under its id.
                    Assert.Equal(images[i], host.GetStringAsync("http://127.0.0.1:8192/images/" + ids[i]).Result);
                }
            }
            // The log line names the first image with the MD5 of its content.
            Assert.Contains($"#{ids[0]} {Oblelor.Security.UtilCrypto.ComputeMd5(images[0])} envoyée", Html(client, "/admin/api/images-sync/logs"));

            Html(client, "/admin/api/images-sync/stop");
            // Right after stop, the status message reads "Stopping...".
            Assert.Equal("Stopping...", (string)JObject.Parse(Html(client, "/admin/api/images-sync/status"))["Msg"]);

            Html(client, "/admin/api/images-sync/reset");
            // Reset clears DateSync for every image, and the status count follows.
            Assert.Equal(0, Site.Count("select count(*) from images where DateSync is not null"));
            Assert.Equal(0, (int)JObject.Parse(Html(client, "/admin/api/images-sync/status"))["NbImagesSynced"]);
            // A request that is not signed in is redirected to login.
            Assert.StartsWith("/admin/Login.aspx", Site.Get("/admin/api/images-sync/start").Headers.Location.ToString());
        }

        // 6. Recycle bin

        /// <summary>Deletes the row as the site's Delete does: the deleted table keeps the object in JSON, with its id.</summary>
        private static void Delete(string table, ObjectType type, int id)
        {
            // Id is added to the JSON so the deleted row keeps the object's id inside its data
            // too.
            var json = Data(table, id);
            json["Id"] = id;
            // One batch copies the row into deleted and removes it. The data is written as a
            // compact JSON string, not as bytes.
            Site.Scalar($"insert into deleted (idDeleted, [type], data) values (@id, @type, @data); delete from {table} where id = @id",
                new SqlParameter("@id", id), new SqlParameter("@type", (int)type), new SqlParameter("@data", json.ToString(Formatting.None)));
        }

        [Fact]
        public void RecycleBinListsADeletedProductAndUndeletePutsItBack()
        {
            var product = NewProduct("Lampe " + _tag, new { Price = 12.5m });
            Delete("products", ObjectType.Product, product);
            var client = Site.SignedIn(Permission.ProductAdd);

            // First with a matching Id picks this product among others deleted earlier.
            var listed = JArray.Parse(Html(client, "/admin/api/deleted-object-list?type=Product")).Cast<JObject>().First(o => (int)o["Id"] == product);
            Assert.Contains("TitleFr: Lampe " + _tag, (string)listed["Data"]);
            // The listing shows the data as "key: value" text, with no JSON braces.
            Assert.DoesNotContain("{", (string)listed["Data"]);

            var answer = JObject.Parse(Html(client, $"/admin/api/deleted-object-undelete?id={product}&type=Product"));
            Assert.True((bool)answer["Success"]);
            // The undelete message is the product's title.
            Assert.Equal("Lampe " + _tag, (string)answer["Message"]);
            Assert.Equal(12.5m, (decimal)Data("products", product)["Price"]);
        }

        [Fact]
        public void UndeleteRestoresTheSameObjectUnderItsIdNoLongerDeleted()
        {
            // Barcode and an inventory under store 1 check that nested and extra fields survive
            // the round trip.
            var product = NewProduct("Horloge " + _tag, new { BarCode = "H" + _tag, Inventories = new Dictionary<int, object> { [1] = new { Qty = 4 } } });
            // Saved with IsDeleted true. After undelete, the flag must read false.
            var category = Site.Insert("category", JsonConvert.SerializeObject(new { TitleFr = "Rayon " + _tag, IdParent = 1, IsDeleted = true }));
            var customer = Site.Insert("customer", JsonConvert.SerializeObject(new { Email = "corbeille-" + _tag + "@example.com", IsDeleted = true }));
            var before = new[] { Data("products", product), Data("category", category), Data("customer", customer) };
            Delete("products", ObjectType.Product, product);
            Delete("category", ObjectType.Category, category);
            Delete("customer", ObjectType.Customer, customer);
            var client = Site.SignedIn(Permission.ProductAdd);

            foreach (var (type, id) in new[] { ("Product", product), ("Category", category), ("Customer", customer) })
            {
                Assert.True((bool)JObject.Parse(Html(client, $"/admin/api/deleted-object-undelete?id={id}&type={type}"))["Success"], type);
            }

            var after = new[] { Data("products", product), Data("category", category), Data("customer", customer) };
            Assert.Equal(product, (int)after[0]["Id"]);
            // Fields are compared as strings, so Price must keep the same textual value.
            Assert.Equal(new[] { "Code", "TitleFr", "BarCode", "Price" }.Select(k => (string)before[0][k]), new[] { "Code", "TitleFr", "BarCode", "Price" }.Select(k => (string)after[0][k]));
            Assert.Equal(4m, (decimal)after[0]["Inventories"]["1"]["Qty"]);
            // The separate code column is restored as well as the JSON.
            Assert.Equal((string)before[0]["Code"], (string)Site.Scalar("select code from products where id = @id", new SqlParameter("@id", product)));
            Assert.Equal(new object[] { category, "Rayon " + _tag, 1, false }, new object[] { (int)after[1]["Id"], (string)after[1]["TitleFr"], (int)after[1]["IdParent"], (bool)after[1]["IsDeleted"] });
            Assert.Equal(new object[] { customer, "corbeille-" + _tag + "@example.com", false }, new object[] { (int)after[2]["Id"], (string)after[2]["Email"], (bool)after[2]["IsDeleted"] });
        }

        // 7. Fix of one order line

        [Fact]
        public void FixInventoryInvoiceSetsTheInventoryBeforeOfTheLine()
        {
            var product = NewProduct("Bille " + _tag);
            var line = Save(TransactionType.Sales, NewStore("Correction"), Day, (product, 1, 3))[0];
            var client = Site.SignedIn(Permission.ReportSales);

            // The endpoint answers "true" once the line's InvBefore is set to 5.
            Assert.Equal("true", Html(client, $"/admin/api/fix-inventory-invoice?idOrderLine={line}&invBefore=5"));
            Assert.Equal(5m, InvBefore(line));
            // Order line id 0 matches no line, so the answer is "false".
            Assert.Equal("false", Html(client, "/admin/api/fix-inventory-invoice?idOrderLine=0&invBefore=5"));
        }

        // 8. Redirects

        [Fact]
        public void RedirectAddedIsAnsweredWithAPermanentRedirectUntilDeleted()
        {
            // Redirects are tested against the WebSite setting. If it differs from the site's
            // address, it is set and the site restarted, and both are undone in finally.
            var siteUrl = Site.Scalar("select value from settings where [key] = 'WebSite'") as string;
            if (siteUrl != Site.Url)
            {
                Site.SetSetting("WebSite", Site.Url);
                Site.Restart();
            }
            try
            {
                var prefix = "/vieux-" + _tag;
                // A target on the site itself is stored and listed without its host part.
                var list = Site.Text(Site.Get($"/admin/AjaxRedirectManager.ashx?action=add&prefix={prefix}&redirect={WebUtility.UrlEncode(Site.Url + "/fr/?de=vieux")}"));
                Assert.Contains($"<td>{prefix}</td><td>/fr/?de=vieux</td>", list);
                // An outside target stays absolute. This list, the latest one, holds both rows
                // whose ids are read below.
                list = Site.Text(Site.Get($"/admin/AjaxRedirectManager.ashx?action=add&prefix=/ailleurs-{_tag}&redirect={WebUtility.UrlEncode("https://autre.example/page")}"));

                // The prefix also matches deeper paths and answers with 301.
                var moved = Site.Get(prefix + "/produit.aspx");
                Assert.Equal(HttpStatusCode.MovedPermanently, moved.StatusCode);
                Assert.Equal("/fr/?de=vieux", moved.Headers.Location.ToString());
                Assert.Equal("https://autre.example/page", Site.Get("/ailleurs-" + _tag).Headers.Location.ToString());

                foreach (var r in new[] { prefix, "/ailleurs-" + _tag })
                {
                    // Pulls the row's data-id from the delete link in the list.
                    var id = System.Text.RegularExpressions.Regex.Match(list, "<td>" + r + "</td><td>[^<]*</td><td><a class=\"delete\" [^>]*data-id=\"(\\d+)\"").Groups[1].Value;
                    Assert.DoesNotContain("<td>" + r + "</td>", Site.Text(Site.Get("/admin/AjaxRedirectManager.ashx?action=delete&id=" + id)));
                }
                // Once deleted, the old prefix no longer gives a permanent redirect.
                Assert.NotEqual(HttpStatusCode.MovedPermanently, Site.Get(prefix + "/produit.aspx").StatusCode);
            }
            finally
            {
                if (siteUrl != Site.Url)
                {
                    Site.SetSetting("WebSite", siteUrl);
                    Site.Restart();
                }
            }
        }

        // 9. Product export

        [Fact]
        public void ExportWritesEveryProductAsJsonToDownload()
        {
            var product = NewProduct("Puzzle " + _tag);
            var client = Site.SignedIn(Permission.ALLOW_EXPORT);

            // Posts with no fields, pressing the product export button.
            var response = WebForm.Post(client, "/admin/Exporter.aspx", new Dictionary<string, string>(), "cmdProduct");
            Assert.Contains("Exportation complété", Site.Text(response));

            // The export file is downloaded without signing in and must hold every product, this
            // one included.
            var exported = JArray.Parse(Site.Get("/export/product.json").Content.ReadAsStringAsync().Result);
            var one = exported.Cast<JObject>().Single(p => (int)p["Id"] == product);
            Assert.Equal("Puzzle " + _tag, (string)one["TitleFr"]);
            // 4 is NewProduct's default material cost, so the export keeps cost fields.
            Assert.Equal(4m, (decimal)one["CostMaterial"]);
        }

        // 10. Copy between databases

        [Fact]
        public void CopyProductsBetweenDatabasePageOpens()
        {
            // Uses an unsigned client and checks only that the page heading is served.
            Assert.Contains("<h1>Copier des produits entre bases de données</h1>", Html(Site.Client(), "/admin/CopyProductsBetweenDatabase.aspx"));
        }
    }
}
