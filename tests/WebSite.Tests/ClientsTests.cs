/*
 * Calls the site as its outside clients do: a SOAP 1.1 web service, a deflated protobuf download,
 * the supplier intranet pages and the e-mail template pages. Each test writes its own stores,
 * products, customers, suppliers and sales straight into the database. Names and addresses carry a
 * random per-instance tag, so queries, log files and e-mails match only that test's rows. Sale
 * writes orders the way the point of sale saves them, Soap and Download wrap the two protocols,
 * and Mail reads a message back out of the mail sink's log. Dispose removes the stores a test
 * made.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;
using Oblelor;
using Pos.Shared;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The point of sale's web service and download, the supplier intranet and the e-mail pages, called as their clients do.</summary>
    public class ClientsTests : IDisposable
    {
        /// <summary>
        /// Namespace of the service's XML. Soap uses it for the body element, the SOAPAction header
        /// and the response lookup, and Result uses it for the result element.
        /// </summary>
        private const string Ns = "http://pos.example/";
        /// <summary>
        /// Ids of the stores this instance made; Dispose deletes them.
        /// </summary>
        private readonly List<int> _stores = new List<int>();
        /// <summary>
        /// First 8 hex digits of a new Guid. xUnit makes a new instance for each test, so each test
        /// gets its own tag.
        /// </summary>
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Three days before today, set once when the class is first used. Every sale and report
        /// range is built around it; for example, the weekly download expects this day inside the
        /// week that began six days ago.
        /// </summary>
        private static readonly DateTime Day = DateTime.Today.AddDays(-3);

        /// <summary>
        /// xUnit disposes the instance after each test, so the stores that test made are deleted
        /// then; rows in the other tables stay.
        /// </summary>
        public void Dispose()
        {
            foreach (var id in _stores)
            {
                Site.Scalar("delete from stores where id = @id", new SqlParameter("@id", id));
            }
        }

        private int NewStore()
        {
            // The id is recorded right after the insert, so Dispose deletes the store even if the
            // test fails later.
            var id = Site.Insert("stores", JsonConvert.SerializeObject(new Store { Name = "Magasin " + _tag, Enable = true }));
            _stores.Add(id);
            return id;
        }

        private int NewProduct(string title, decimal price, object extra = null)
        {
            // A random code keeps products from clashing across runs; the title carries the tag.
            var code = "C" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var json = Newtonsoft.Json.Linq.JObject.FromObject(new { Code = code, TitleFr = title + " " + _tag, Price = price });
            if (extra != null)
            {
                // JObject.Merge adds the extra properties, and any with the same name as Code,
                // TitleFr or Price replaces it.
                json.Merge(Newtonsoft.Json.Linq.JObject.FromObject(extra));
            }
            var id = Site.Insert("products", json.ToString());
            // The code column is also set after the insert, so queries on products.code find the
            // same code as the JSON.
            Site.Scalar("update products set code = @c where id = @id", new SqlParameter("@c", code), new SqlParameter("@id", id));
            return id;
        }

        /// <summary>
        /// Customer with a tagged last name and the given group ids; with no groups, IdGroups is an
        /// empty list.
        /// </summary>
        private int NewCustomer(string email, params int[] groups) =>
            Site.Insert("customer", JsonConvert.SerializeObject(new { Email = email, FirstName = "Léa", LastName = "Client " + _tag, IdGroups = groups }));

        /// <summary>
        /// Supplier stored as a category of type Supplier under parent 1. The password is kept as
        /// ComputeMd5WithSalt's hash, the form the tests later look for in Password, or null. The
        /// token may be null for the cases of a supplier without one.
        /// </summary>
        private int NewSupplier(string email, string password, string token) =>
            Site.Insert("category", JsonConvert.SerializeObject(new
            {
                TitleFr = "Fournisseur " + _tag, Type = CategoryType.Supplier, IdParent = 1, Email = email,
                Password = password == null ? null : Oblelor.Security.UtilCrypto.ComputeMd5WithSalt(password), OnlineAccessToken = token,
            }));

        /// <summary>A sale as the point of sale saves it (its row of [Order], its lines in OrderLine).</summary>
        private static int Sale(int idStore, int idPos, int idCustomer, DateTime date, params (int idProduct, decimal qty, decimal price)[] lines)
        {
            // Each line's SubTotal is qty times price, so (3, 3.25) gives 9.75. The total is then
            // taken from SubTotalItem, which the decode test expects to be 29.74 for lines of 9.75
            // and 19.99.
            var t = new Transaction
            {
                Type = TransactionType.Sales, IdStore = idStore, IdPOS = idPos, IdCustomer = idCustomer, DateCreated = date, Employee = "Caissier",
                Lines = lines.Select(l => new TransactionLine { IdProduct = l.idProduct, Qty = l.qty, UnitPrice = l.price, SubTotal = l.qty * l.price }).ToList(),
            };
            t.Total = t.SubTotalItem;
            // The [Order] row and its JSON go in one statement that returns SCOPE_IDENTITY as the
            // new id. A customer of 0 is written as NULL, so sales without a customer have no
            // IdCustomer.
            t.Id = Convert.ToInt32(Site.Scalar("insert into [Order] (type, IdCustomer, idStore, idPos, DateCreated, data) values (1, @c, @s, @p, @d, @data); select SCOPE_IDENTITY()",
                new SqlParameter("@c", idCustomer == 0 ? (object)DBNull.Value : idCustomer), new SqlParameter("@s", idStore), new SqlParameter("@p", idPos),
                new SqlParameter("@d", date), new SqlParameter("@data", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(t)))));
            // Each line becomes an OrderLine row with its own JSON, zero taxes and the new order
            // id, so the lines must be written after the order.
            foreach (var l in t.Lines)
            {
                Site.Scalar("insert into OrderLine (idOrder, idProduct, Qty, UnitPrice, SubTotal, tax1, tax2, data) values (@o, @p, @q, @u, @s, 0, 0, @data)",
                    new SqlParameter("@o", t.Id), new SqlParameter("@p", l.IdProduct), new SqlParameter("@q", l.Qty), new SqlParameter("@u", l.UnitPrice),
                    new SqlParameter("@s", l.SubTotal), new SqlParameter("@data", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(l))));
            }
            return t.Id;
        }

        /// <summary>Calls a method of /Service.asmx as a SOAP 1.1 client does; returns its response element.</summary>
        internal static XElement Soap(string method, string parameters)
        {
            // The method element sits in Ns and wraps the parameters as given, so callers pass
            // them as XML already escaped.
            var envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + $"<{method} xmlns=\"{Ns}\">{parameters}</{method}></soap:Body></soap:Envelope>";
            var request = new HttpRequestMessage(HttpMethod.Post, "/Service.asmx") { Content = new StringContent(envelope, Encoding.UTF8, "text/xml") };
            // The SOAPAction value is quoted and is Ns followed by the method name, the same form
            // the WSDL test looks for.
            request.Headers.Add("SOAPAction", "\"" + Ns + method + "\"");
            var response = Site.Client().SendAsync(request).Result;
            var xml = response.Content.ReadAsStringAsync().Result;
            // On any status other than OK the response body becomes the failure message, so a SOAP
            // fault shows its text.
            Assert.True(response.StatusCode == HttpStatusCode.OK, xml);
            // Single throws unless exactly one {method}Response element is found.
            return XDocument.Parse(xml).Descendants(XName.Get(method + "Response", Ns)).Single();
        }

        /// <summary>
        /// Null when the response has no {method}Result element; ShipOrder's success case expects
        /// exactly that.
        /// </summary>
        private static string Result(XElement response, string method) => response.Element(XName.Get(method + "Result", Ns))?.Value;

        /// <summary>
        /// Reads a row's JSON data as text by id; the table name goes into the SQL as written.
        /// </summary>
        private static string Data(string table, int id) =>
            Encoding.UTF8.GetString((byte[])Site.Scalar($"select data from {table} where id = @id", new SqlParameter("@id", id)));

        /// <summary>The last e-mail the sink received for the address: its headers and its body decoded.</summary>
        private static string Mail(string to)
        {
            // The sink's log separates messages with MESSAGE FOLLOWS and prints each line as a
            // byte literal b'...'. The last message whose To line matches is taken, so a later
            // send is read rather than an earlier one.
            var message = Site.MailLog().Split(new[] { "MESSAGE FOLLOWS" }, StringSplitOptions.None).LastOrDefault(m => m.Contains("b'To: " + to + "'"));
            Assert.True(message != null, "no e-mail to " + to);
            // Each line is trimmed and its b'...' wrapper removed, leaving the raw header or body
            // line.
            var lines = message.Split('\n').Select(l => Regex.Replace(l.Trim(), "^b'(.*)'$", "$1")).ToList();
            // The body is every line after the first empty one, which ends the headers, up to a
            // line starting with ----. The lines are joined without separators, so base64 lines
            // form one string.
            var body = string.Concat(lines.SkipWhile(l => l.Length > 0).Skip(1).TakeWhile(l => !l.StartsWith("----")));
            if (message.Contains("Content-Transfer-Encoding: base64"))
            {
                // Base64 bodies are decoded as UTF-8; other bodies are used as they are.
                body = Encoding.UTF8.GetString(Convert.FromBase64String(body));
            }
            var subject = lines.FirstOrDefault(l => l.StartsWith("Subject: ")) ?? "";
            // Math.Min keeps Substring in range when no Subject line exists and subject is empty.
            // Decode replaces each encoded word and the whitespace after it, so adjacent words
            // join. In the Q form _ is a space, =XX is a hex byte and any other character is its
            // own byte; for example, =C3=A9 gives the two UTF-8 bytes of é. The result starts with
            // the subject, which tests check with StartsWith.
            return Decode(subject.Substring(Math.Min(subject.Length, 9))) + "\n" + body;
        }

        /// <summary>A header's text with its encoded words (=?utf-8?Q?...?= or ?B?) decoded.</summary>
        private static string Decode(string header) =>
            Regex.Replace(header, @"=\?utf-8\?([QB])\?(.*?)\?=\s*", m => m.Groups[1].Value == "B"
                ? Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[2].Value))
                : Encoding.UTF8.GetString(Regex.Matches(m.Groups[2].Value.Replace('_', ' '), "=([0-9A-F]{2})|.").Cast<Match>()
                    .Select(c => c.Groups[1].Success ? Convert.ToByte(c.Groups[1].Value, 16) : (byte)c.Value[0]).ToArray()), RegexOptions.IgnoreCase);

        /// <summary>The download of /PosDownload.ashx, inflated and read as the protobuf list of T.</summary>
        private static List<T> Download<T>(string query)
        {
            // The query names the type and its filters.
            var response = Site.Get("/PosDownload.ashx?" + query);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("application/octet-stream", response.Content.Headers.ContentType.MediaType);
            ProtoBufUtil.Startup();
            // The body is raw deflate data with no gzip header; once inflated, it is a protobuf
            // List<T>.
            using (var inflated = new DeflateStream(response.Content.ReadAsStreamAsync().Result, CompressionMode.Decompress))
            {
                return ProtoBuf.Serializer.Deserialize<List<T>>(inflated);
            }
        }

        // ---- Job 1: the web service ----

        [Fact]
        public void WebService_ServesItsWsdlAndEachCallDoesItsJob()
        {
            var wsdl = Site.Text(Site.Get("/Service.asmx?wsdl"));
            // Each listed method must appear in the WSDL with its soapAction.
            foreach (var method in new[] { "ErrorPush", "CategoryMove", "AddPos", "ShipOrder", "SalesReport", "InternetOrderUpdateAssignedTo", "GetGiftCardTransaction", "SettingsUpdate" })
            {
                Assert.Contains("soapAction=\"" + Ns + method + "\"", wsdl);
            }

            Soap("ErrorPush", $"<errors>Erreur {_tag}</errors><identification>caisse {_tag}</identification>");
            // ErrorPush writes the errors to a file named after the identification under
            // App_Data/Logs/error-client. The tag makes that name unique, so Single finds exactly
            // one file.
            var logs = Directory.GetFiles(Path.Combine(Site.Root, "src", "App_Data", "Logs", "error-client"), $"log-caisse {_tag}_*.txt");
            Assert.Equal("Erreur " + _tag, File.ReadAllText(Assert.Single(logs)));
            // The error is also mailed to the settings' Email value, or to the fallback address
            // when that setting is missing.
            Assert.Contains("Erreur " + _tag, Mail(Site.Scalar("select [value] from settings where [key] = 'Email'") as string ?? "noreply@localhost"));

            var idParent = Site.Insert("category", JsonConvert.SerializeObject(new { TitleFr = "Parent " + _tag, IdParent = 1 }));
            var idChild = Site.Insert("category", JsonConvert.SerializeObject(new { TitleFr = "Enfant " + _tag, IdParent = 1 }));
            // The first move succeeds and writes the new parent into the child's JSON. The same
            // move again gives false, as does a category id that doesn't exist.
            Assert.Equal("true", Result(Soap("CategoryMove", $"<idCatToMove>{idChild}</idCatToMove><idCatNewRoot>{idParent}</idCatNewRoot>"), "CategoryMove"));
            Assert.Contains("\"IdParent\":" + idParent + ",", Data("category", idChild));
            Assert.Equal("false", Result(Soap("CategoryMove", $"<idCatToMove>{idChild}</idCatToMove><idCatNewRoot>{idParent}</idCatNewRoot>"), "CategoryMove"));
            Assert.Equal("false", Result(Soap("CategoryMove", $"<idCatToMove>{int.MaxValue}</idCatToMove><idCatNewRoot>{idParent}</idCatNewRoot>"), "CategoryMove"));

            var idStore = NewStore();
            var messages = new List<string>();
            // A client on the communication server collects what the site broadcasts while AddPos
            // runs.
            using (var socket = new WebSocketSharp.WebSocket("ws://127.0.0.1:8181" + CommunicationServer.Path))
            {
                // OnMessage runs on the socket's own thread, hence the lock around Add.
                socket.OnMessage += (s, e) => { lock (messages) messages.Add(e.Data); };
                socket.Connect();
                Soap("AddPos", $"<name>Caisse {_tag}</name><idStore>{idStore}</idStore>");
                // Waits up to 50 rounds of 100 ms, about five seconds, for a broadcast naming the
                // new point of sale.
                for (var i = 0; i < 50 && !messages.ToList().Any(m => m.Contains("Caisse " + _tag)); i++)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            Assert.Contains(messages, m => m.Contains("\"Object\":\"PointOfSale\"") && m.Contains("\"Name\":\"Caisse " + _tag + "\""));
            // The new pos row's JSON holds the name followed directly by the store id.
            Assert.Equal(1, Site.Count("select count(*) from pos where data like @d", new SqlParameter("@d", $"%\"Name\":\"Caisse {_tag}\",\"IdStore\":{idStore}%")));

            var idOrder = Site.Insert("InternetOrder", "{\"Status\":1}");
            Soap("InternetOrderUpdateAssignedTo", $"<idInternetOrder>{idOrder}</idInternetOrder><assignedTo>Julie {_tag}</assignedTo>");
            Assert.Contains("\"AssignedTo\":\"Julie " + _tag + "\"", Data("InternetOrder", idOrder));

            // Two gift rows under one number, +50 and then -20 a day later; the service returns
            // both amounts in that order.
            Site.Scalar("insert into gift (number, amount, [date]) values (@n, 50, @d); insert into gift (number, amount, [date]) values (@n, -20, @d2)",
                new SqlParameter("@n", "G" + _tag), new SqlParameter("@d", Day), new SqlParameter("@d2", Day.AddDays(1)));
            // Amounts are parsed with the invariant culture to match the XML's decimal point.
            var gifts = Soap("GetGiftCardTransaction", $"<number>G{_tag}</number>").Descendants(XName.Get("Amount", Ns)).Select(a => decimal.Parse(a.Value, System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(new[] { 50m, -20m }, gifts);

            Soap("SettingsUpdate", $"<key>ClientsTest</key><value>v{_tag}</value>");
            Assert.Equal("v" + _tag, Site.Scalar("select [value] from settings where [key] = 'ClientsTest'"));
        }

        [Fact]
        public void WebService_ShipOrder_StoresTheTrackingAndMailsTheOrderShippedPage()
        {
            var email = $"expedie-{_tag}@example.com";
            var idSale = Sale(NewStore(), 9001, NewCustomer(email), Day, (NewProduct("Expédié", 10), 1, 10));
            // On success there is no result element. The tracking code lands in the order's JSON
            // and the shipped e-mail goes to the customer.
            Assert.Null(Result(Soap("ShipOrder", $"<idOrder>{idSale}</idOrder><trackingCode>TRK{_tag}</trackingCode><sendEmail>true</sendEmail>"), "ShipOrder"));
            Assert.Contains("\"ShippingTracking\":\"TRK" + _tag + "\"", Data("[Order]", idSale));
            var mail = Mail(email);
            Assert.StartsWith("Votre commande a été expédiée", mail);
            Assert.Contains("TRK" + _tag, mail);
            Assert.Contains($"Client {_tag},", mail);
            Assert.Contains($"envoyé à {email}.", mail);
            // In the mailed HTML the & of the order link is escaped as &amp;.
            Assert.Contains("POSViewOrder.aspx?trans=1&amp;id=" + idSale, mail);

            // A customer whose address can't receive it: the tracking is kept, the error text comes back.
            var idOther = Sale(NewStore(), 9001, NewCustomer("pas-un-courriel-" + _tag), Day, (NewProduct("Expédié", 10), 1, 10));
            // The second customer's address has no @ and can't be mailed. The result is the error
            // text, yet the tracking code is still stored.
            Assert.StartsWith("Error lors de l'envoie du email NoEmail", Result(Soap("ShipOrder", $"<idOrder>{idOther}</idOrder><trackingCode>X{_tag}</trackingCode><sendEmail>true</sendEmail>"), "ShipOrder"));
            Assert.Contains("\"ShippingTracking\":\"X" + _tag + "\"", Data("[Order]", idOther));
        }

        /// <summary>
        /// Runs SalesReport for Day from midnight to 23:59:59 and maps each ProductQtyValue to its
        /// product id with its Qty and Value. An empty id array sends an empty list element, and 0
        /// sends the category or group filter as 0.
        /// </summary>
        private Dictionary<int, (int qty, decimal price)> SalesReport(int[] idStores, int[] idPos, int idCat, int idGroup)
        {
            // Writes ids as <int> elements, the SOAP form of an int array.
            string Ints(int[] ids) => string.Concat(ids.Select(i => $"<int>{i}</int>"));
            var response = Soap("SalesReport", $"<idStores>{Ints(idStores)}</idStores><idPos>{Ints(idPos)}</idPos><dateFrom>{Day:yyyy-MM-dd}T00:00:00</dateFrom>"
                + $"<dateTo>{Day:yyyy-MM-dd}T23:59:59</dateTo><idCatFilter>{idCat}</idCatFilter><idGroupFilter>{idGroup}</idGroupFilter>");
            return response.Descendants(XName.Get("ProductQtyValue", Ns)).ToDictionary(
                p => int.Parse(p.Element(XName.Get("IdProduct", Ns)).Value),
                p => (int.Parse(p.Element(XName.Get("Qty", Ns)).Value), decimal.Parse(p.Element(XName.Get("Value", Ns)).Value, System.Globalization.CultureInfo.InvariantCulture)));
        }

        [Fact]
        public void SalesReport_FiltersByStorePointOfSaleCategoryAndGroup()
        {
            var idStore = NewStore();
            var idCategory = Site.Insert("category", JsonConvert.SerializeObject(new { TitleFr = "Rapport " + _tag, IdParent = 1 }));
            var p1 = NewProduct("Dans la catégorie", 10, new { IdCategoryDefault = idCategory, IdCategories = new[] { idCategory } });
            var p2 = NewProduct("Hors catégorie", 5);
            // A random group id from 900000 to 999998, given only to the member customer.
            var idGroup = 900000 + new Random().Next(99999);
            var member = NewCustomer($"membre-{_tag}@example.com", idGroup);
            var other = NewCustomer($"autre-{_tag}@example.com");
            // In the test store, the member on 9001 buys 2 of p1 and 1 of p2, another customer on
            // 9002 buys 3 of p1, and a sale with no customer on 9002 takes 4 of p2. The 7 of p1 in
            // a second store must never be counted.
            Sale(idStore, 9001, member, Day.AddHours(10), (p1, 2, 10), (p2, 1, 5));
            Sale(idStore, 9002, other, Day.AddHours(11), (p1, 3, 10));
            Sale(idStore, 9002, 0, Day.AddHours(12), (p2, 4, 5));
            Sale(NewStore(), 9001, member, Day.AddHours(10), (p1, 7, 10));

            var all = SalesReport(new[] { idStore }, new int[0], 0, 0);
            // Over all points of sale, p1 is 2 + 3 = 5 and p2 is 1 + 4 = 5. Value comes back as
            // the unit price, 10 and 5, not qty times price.
            Assert.Equal((5, 10m), all[p1]);
            Assert.Equal((5, 5m), all[p2]);

            var pos1 = SalesReport(new[] { idStore }, new[] { 9001 }, 0, 0);
            // Restricted to 9001, only the member's sale remains: 2 of p1 and 1 of p2.
            Assert.Equal((2, 10m), pos1[p1]);
            Assert.Equal((1, 5m), pos1[p2]);

            var inCategory = SalesReport(new[] { idStore }, new int[0], idCategory, 0);
            // The category filter keeps p1 with all 5 sold; p2, outside the category, is absent
            // from the result.
            Assert.Equal((5, 10m), inCategory[p1]);
            Assert.False(inCategory.ContainsKey(p2));

            // The group keeps the sales to its members (not the other customer's, nor those without a customer).
            var group = SalesReport(new[] { idStore }, new int[0], 0, idGroup);
            Assert.Equal((2, 10m), group[p1]);
            Assert.Equal((1, 5m), group[p2]);
        }

        // ---- Job 2: the download ----

        [Fact]
        public void Download_SendsEachTypesProtobufListDeflated()
        {
            var idStore = NewStore();
            var idProduct = NewProduct("Téléchargé", 12);
            var idCustomer = NewCustomer($"telecharge-{_tag}@example.com");
            var idSale = Sale(idStore, 9003, idCustomer, Day.AddHours(9), (idProduct, 2, 12));

            // Here from and to are DateTime ticks. The entry for Day holds the 2 sold, and no
            // entry lies past the range's end.
            var byRange = Download<SaleStats>($"type=SaleStats&from={Day.Ticks}&to={Day.AddDays(1).Ticks}");
            var day = Assert.Single(byRange, s => s.Date == Day);
            Assert.Equal(2, day.Stat.Single(s => s.IdProduct == idProduct && s.IdStore == idStore).Qty);
            Assert.DoesNotContain(byRange, s => s.Date > Day.AddDays(1));

            // Weeks end today: the sale of three days ago is in the week that began six days ago.
            var week = Assert.Single(Download<SaleStats>("type=SaleStats&nbWeeks=2"), w => w.Stat.Any(s => s.IdProduct == idProduct));
            Assert.Equal(DateTime.Today.AddDays(-6), week.Date);
            Assert.Equal(2, week.Stat.Single(s => s.IdProduct == idProduct).Qty);

            // Here from and to are dates; filtered by store and customer, only this test's sale
            // comes back.
            var transactions = Download<Transaction>($"type=Transaction&idStores={idStore}&from={Day:yyyy-MM-dd}&to={Day.AddDays(1):yyyy-MM-dd}&idCustomer={idCustomer}");
            Assert.Equal(idSale, Assert.Single(transactions).Id);

            var idOrder = Site.Insert("InternetOrder", $"{{\"IdCustomer\":{idCustomer},\"Status\":1,\"Notes\":\"Commande {_tag}\"}}");
            // The Status and IdCustomer columns are set to match the JSON. The download is then
            // filtered by status 1 and by customer, and status 2 returns nothing.
            Site.Scalar("update InternetOrder set Status = 1, IdCustomer = @c where id = @id", new SqlParameter("@c", idCustomer), new SqlParameter("@id", idOrder));
            var orders = Download<InternetOrder>($"type=InternetOrder&status=1&idCustomer={idCustomer}");
            Assert.Equal("Commande " + _tag, Assert.Single(orders).Notes);
            Assert.Empty(Download<InternetOrder>($"type=InternetOrder&status=2&idCustomer={idCustomer}"));
        }

        [Fact]
        public void Download_DecodesBackToTheTransactionSavedWithItsLines()
        {
            var idStore = NewStore();
            var p1 = NewProduct("Ligne un", 3.25m);
            var p2 = NewProduct("Ligne deux", 19.99m);
            var idSale = Sale(idStore, 9004, 0, Day.AddHours(14), (p1, 3, 3.25m), (p2, 1, 19.99m));

            var decoded = Assert.Single(Download<Transaction>($"type=Transaction&invoice={idSale}&from={Day:yyyy-MM-dd}&to={Day.AddDays(1):yyyy-MM-dd}"));
            // The decoded transaction matches what Sale wrote: 3 × 3.25 = 9.75 plus 19.99 gives
            // the total 29.74.
            Assert.Equal((idSale, TransactionType.Sales, idStore, 9004, "Caissier", Day.AddHours(14), 29.74m),
                (decoded.Id, decoded.Type, decoded.IdStore, decoded.IdPOS, decoded.Employee, decoded.DateCreated, decoded.Total));
            Assert.Equal(new[] { (p1, 3m, 3.25m, 9.75m), (p2, 1m, 19.99m, 19.99m) }, decoded.Lines.Select(l => (l.IdProduct, l.Qty, l.UnitPrice, l.SubTotal)));

            // Without the invoice, the lines stay unread.
            var listed = Download<Transaction>($"type=Transaction&idStores={idStore}&from={Day:yyyy-MM-dd}&to={Day.AddDays(1):yyyy-MM-dd}");
            Assert.Empty(Assert.Single(listed).Lines ?? new List<TransactionLine>());

            // With an amount range, the limit counts the transactions in the range, not a cheaper one made before.
            Sale(idStore, 9004, 0, Day.AddHours(9), (p1, 1, 3.25m));
            // The cheaper sale at 9:00 totals 3.25, outside 20 to 100, so limit=1 still returns
            // the 29.74 sale made at 14:00.
            Assert.Equal(idSale, Assert.Single(Download<Transaction>($"type=Transaction&idStores={idStore}&amount1=20&amount2=100&limit=1&from={Day:yyyy-MM-dd}&to={Day.AddDays(1):yyyy-MM-dd}")).Id);
        }

        // ---- Job 3: the supplier intranet ----

        private string IntranetReport(int idStore) => $"/Fournisseur/?from={Day:yyyy-MM-dd}&to={DateTime.Today:yyyy-MM-dd}&store={idStore}";

        [Fact]
        public void SupplierIntranet_IdentifiesSignsInShowsItsProductsAndSignsOut()
        {
            // An address no supplier has is refused at the identification step.
            var unknown = WebForm.Post(Site.Client(new CookieContainer()), "/Fournisseur/", new Dictionary<string, string> { ["txtEmail"] = $"inconnu-{_tag}@example.com" }, "cmdIdentification");
            Assert.Contains("Aucun fournisseur n'a ce courriel", Site.Text(unknown));

            var email = $"fournisseur-{_tag}@example.com";
            var idSupplier = NewSupplier(email, "secret", "jeton" + _tag);
            var idStore = NewStore();
            // The supplier's own product, with a cost of 8 and 7 units in the new store's
            // inventory; the other product has no supplier.
            var mine = NewProduct("Du fournisseur", 20, new { IdCategorySuppliers = new[] { idSupplier }, CostMaterial = 8, Inventories = new Dictionary<int, object> { [idStore] = new { Qty = 7 } } });
            var notMine = NewProduct("D'un autre", 30);
            // One ordinary sale of 2 of the supplier's product, then two more orders of it
            // switched to type 13: 1 in this store and 3 in another.
            Sale(idStore, 9001, 0, Day.AddHours(10), (mine, 2, 20), (notMine, 1, 30));
            foreach (var (store, qty) in new[] { (idStore, 1), (NewStore(), 3) })
            {
                Site.Scalar("update [Order] set type = 13 where id = @id", new SqlParameter("@id", Sale(store, 9001, 0, Day.AddHours(11), (mine, qty, 20))));
            }

            var cookies = new CookieContainer();
            var client = Site.Client(cookies);
            var wrong = WebForm.Post(client, "/Fournisseur/?email=" + email, new Dictionary<string, string> { ["txtPassword"] = "mauvais" }, "cmdConnect");
            Assert.Contains("Mot de passe non correspondant", Site.Text(wrong));

            var signedIn = Site.Text(WebForm.Post(client, IntranetReport(idStore) + "&email=" + email, new Dictionary<string, string> { ["txtPassword"] = "secret" }, "cmdConnect"));
            // Cuts the product's table row out by its data-id, then takes its cells in order. Cell
            // 3 is the title, 4 the inventory of 7, 8 the 2 sold, and 9 the 1 from the type-13
            // order in this store; the 3 in the other store are left out by the store filter.
            var row = Regex.Match(signedIn, $"<tr data-id='{mine}'>(.*?)</tr>", RegexOptions.Singleline).Groups[1].Value;
            var cells = Regex.Matches(row, "<td>(.*?)</td>", RegexOptions.Singleline).Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToList();
            Assert.Equal("Du fournisseur " + _tag, cells[3]);
            Assert.Equal("7", cells[4]);
            Assert.Equal("2", cells[8]);
            Assert.Equal("1", cells[9]);
            Assert.DoesNotContain($"data-id='{notMine}'", signedIn);
            // Page totals: 2 sales and 7 items in inventory.
            Assert.Contains("<span id=\"nbSales\">2</span>", signedIn);
            Assert.Contains("<span id=\"invNbItems\">7</span>", signedIn);
            // Signing in leaves supplieremail and supplierpwd cookies under /Fournisseur/.
            var remembered = cookies.GetCookies(new Uri(Site.Url + "/Fournisseur/"));
            Assert.Equal(email, remembered["supplieremail"]?.Value);

            // A later visit with the remembered cookies (a new session) is signed in.
            var back = new CookieContainer();
            // Only the two remembered cookies, with no session cookie, open the report again.
            back.Add(new Uri(Site.Url + "/Fournisseur/"), new Cookie("supplieremail", email, "/Fournisseur/"));
            back.Add(new Uri(Site.Url + "/Fournisseur/"), new Cookie("supplierpwd", remembered["supplierpwd"].Value, "/Fournisseur/"));
            Assert.Contains($"data-id='{mine}'", Site.Text(Site.Get(IntranetReport(idStore), back)));

            var signOut = WebForm.Post(client, "/Fournisseur/", new Dictionary<string, string>(), "cmdLogOut");
            // Sign-out redirects to ?action=logout, which shows the identification form again,
            // lists no products and clears the remembered e-mail cookie.
            Assert.Equal("/Fournisseur/?action=logout", signOut.Headers.Location?.ToString());
            var afterSignOut = client.GetAsync("/Fournisseur/?action=logout").Result;
            Assert.Contains("txtEmail", Site.Text(afterSignOut));
            Assert.DoesNotContain("data-id=", Site.Text(afterSignOut));
            Assert.Null(cookies.GetCookies(new Uri(Site.Url + "/Fournisseur/"))["supplieremail"]);
        }

        [Fact]
        public void SupplierIntranet_AccessEmailCarriesTheLinkThatSetsThePassword()
        {
            // Template 17 is replaced with one where {0} is the supplier's name and {1} the rest
            // of the access link.
            Site.Scalar("delete from Communications where id = 17; insert into Communications (id, data) values (17, @d)", new SqlParameter("@d", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
            {
                Enable = true, TitleFr = "Votre accès fournisseur", HtmlFr = "<p>Bonjour {0},</p><p><a href=\"http://127.0.0.1:8080/Fournisseur/{1}\">Votre accès</a></p>",
            }))));
            var email = $"acces-{_tag}@example.com";
            var idSupplier = NewSupplier(email, null, null);
            var client = Site.Client(new CookieContainer());
            // Asking for the password when none is set creates a token on the supplier and mails
            // the access link.
            var sent = WebForm.Post(client, "/Fournisseur/?email=" + email, new Dictionary<string, string>(), "cmdSendPassword");
            Assert.Contains("Un courriel a été envoyé à " + email, Site.Text(sent));

            var token = Regex.Match(Data("category", idSupplier), "\"OnlineAccessToken\":\"([^\"]+)\"").Groups[1].Value;
            Assert.NotEmpty(token);
            var mail = Mail(email);
            Assert.StartsWith("Votre accès fournisseur", mail);
            Assert.Contains($"Bonjour Fournisseur {_tag},", mail);
            var link = Regex.Match(mail, "href=\"http://127.0.0.1:8080(/Fournisseur/[^\"]+)\"").Groups[1].Value;
            // The link in the HTML mail is escaped, so it is decoded before being compared with
            // the e-mail and token query.
            Assert.Equal($"/Fournisseur/?email={email}&OnlineAccessToken={token}", System.Web.HttpUtility.HtmlDecode(link));
            // The same template opened as a page for that id does not reveal the token.
            Assert.DoesNotContain(token, Site.Text(Site.Get($"/fr/emails/GenericPage.aspx?idCommunication=17&idCustomer={idSupplier}")));

            var first = Site.Client(new CookieContainer());
            // Following the link and posting a password redirects to /Fournisseur/ and stores the
            // password's salted hash.
            var set = WebForm.Post(first, System.Web.HttpUtility.HtmlDecode(link), new Dictionary<string, string> { ["txtPassword"] = "nouveau" + _tag }, "cmdConnect");
            Assert.Equal("/Fournisseur/", set.Headers.Location?.ToString());
            Assert.Contains("\"Password\":\"" + Oblelor.Security.UtilCrypto.ComputeMd5WithSalt("nouveau" + _tag) + "\"", Data("category", idSupplier));
        }

        [Fact]
        public void SupplierIntranet_TokenOpensOnlyWithTheSuppliersOwn()
        {
            var email = $"jeton-{_tag}@example.com";
            NewSupplier(email, "secret", "bon" + _tag);

            var wrong = Site.Get($"/Fournisseur/?email={email}&OnlineAccessToken=mauvais");
            // The response header reports whether the token was accepted; a wrong token shows an
            // error and no products.
            Assert.Equal("False", wrong.Headers.GetValues("X-Oblelor-Access-Token-Valid").Single());
            Assert.Contains("Token invalide", Site.Text(wrong));
            Assert.DoesNotContain("data-id=", Site.Text(wrong));

            // With the right token, onetime=true opens the signed-in page without setting a
            // supplierpwd cookie.
            var once = Site.Get($"/Fournisseur/?email={email}&OnlineAccessToken=bon{_tag}&onetime=true");
            Assert.Equal("True", once.Headers.GetValues("X-Oblelor-Access-Token-Valid").Single());
            Assert.Contains("cmdLogOut", Site.Text(once));
            Assert.False(once.Headers.TryGetValues("Set-Cookie", out var setCookies) && setCookies.Any(c => c.StartsWith("supplierpwd")));

            // A supplier without a token: no token is not theirs, neither to open once nor to set a password.
            var idNone = NewSupplier($"sans-jeton-{_tag}@example.com", "secret", null);
            // With no token stored and none sent, the page is still refused.
            var none = Site.Get($"/Fournisseur/?email=sans-jeton-{_tag}@example.com&onetime=true");
            Assert.Equal("False", none.Headers.GetValues("X-Oblelor-Access-Token-Valid").Single());
            Assert.DoesNotContain("cmdLogOut", Site.Text(none));
            // A password guess for that supplier fails, and its stored hash stays that of secret.
            var guessed = WebForm.Post(Site.Client(new CookieContainer()), $"/Fournisseur/?email=sans-jeton-{_tag}@example.com", new Dictionary<string, string> { ["txtPassword"] = "autre" }, "cmdConnect");
            Assert.Contains("Mot de passe non correspondant", Site.Text(guessed));
            Assert.Contains(Oblelor.Security.UtilCrypto.ComputeMd5WithSalt("secret"), Data("category", idNone));
        }

        // ---- Job 4: the e-mail pages ----

        [Fact]
        public void EmailPages_FillTheirPlaceholdersForACustomerAnOrderARecipientAndTheNewComputer()
        {
            // In template 14, {0} is the e-mail, {1} the order, {2} the name and {3:montant} the
            // query's montant value; the HTML comment must not reach the page.
            Site.Scalar("delete from Communications where id = 14; insert into Communications (id, data) values (14, @d)", new SqlParameter("@d", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
            {
                Enable = true, TitleFr = "Pour {2}", HtmlFr = "<p>Courriel {0}, commande {1}, nom {2}, montant {3:montant}</p><!-- note interne -->",
            }))));
            var email = $"gabarit-{_tag}@example.com";
            var idCustomer = NewCustomer(email);
            var idOrder = Site.Insert("InternetOrder", $"{{\"IdCustomer\":{idCustomer},\"Status\":1}}");

            // Asked by other than the site's own mailing, the pages name no customer by id; a value shows as given.
            var page = Site.Get($"/fr/emails/GenericPage.aspx?idCommunication=14&idCustomer={idCustomer}&idInternetOrder={idOrder}&montant=R%26D%20%2B%205%25").Content.ReadAsStringAsync().Result;
            // montant=R%26D%20%2B%205%25 decodes to R&D + 5% and comes out escaped as R&amp;D.
            // Name and e-mail are filled with sample text rather than the customer's.
            Assert.Matches(@"<title>\s*Pour Prénom Nom\s*</title>", page);
            Assert.Contains($"<p>Courriel email@example.com, commande {idOrder}, nom Prénom Nom, montant R&amp;D + 5%</p>", page);
            Assert.DoesNotContain("note interne", page);

            var idUnique = Guid.NewGuid();
            // A campaign recipient row for this customer, opened by its IdUnique, fills in the
            // real e-mail and name; the order and montant placeholders are left empty.
            Site.Scalar("insert into CampaignRecipients (IdUnique, IdUser, Email) values (@u, @c, @e)", new SqlParameter("@u", idUnique), new SqlParameter("@c", idCustomer), new SqlParameter("@e", email));
            Assert.Contains($"<p>Courriel {email}, commande , nom Léa Client {_tag}, montant </p>", Site.Text(Site.Get($"/fr/emails/GenericPage.aspx?idCommunication=14&id={idUnique}")));

            // Opened by customer id, the new-computer page shows neither the customer's name nor
            // their address.
            var newComputer = Site.Text(Site.Get($"/fr/emails/PageNewComputer.aspx?idCustomer={idCustomer}"));
            Assert.Contains("nouvel ordinateur", newComputer);
            Assert.DoesNotContain($"Client {_tag}", newComputer);
            Assert.DoesNotContain(email, newComputer);

            // A recipient who is no customer (a subscriber) gets it at their address.
            var subscriber = Guid.NewGuid();
            // IdUser 0 marks a recipient who is not a customer; opened by its id, the page still
            // names the recipient's address.
            Site.Scalar("insert into CampaignRecipients (IdUnique, IdUser, Email) values (@u, 0, @e)", new SqlParameter("@u", subscriber), new SqlParameter("@e", "abonne-" + email));
            Assert.Contains($"envoyé à abonne-{email}.", Site.Text(Site.Get($"/fr/emails/PageNewComputer.aspx?id={subscriber}")));
        }
    }
}
