/*
 * Drives the site's customer pages over HTTP against a database the tests share. Each test seeds
 * its own customer, products, web orders and point-of-sale sales through the private helpers, then
 * reads the rendered pages or the rows back. Customer and SignedIn share one plain password, and
 * Customer stores its MD5, so any seeded customer can log in. WebOrderUrl and SaleUrl build the
 * signed links that the printable order page checks, and addresses from Unique keep runs from
 * colliding on the email column. One test changes a setting and restarts the site, so it relies on
 * Site.Restart rereading settings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The customer's side after the cart: printable order, account, registration, newsletter form, wish list.</summary>
    public class AccountTests
    {
        private static string Unique(string name) => name + "." + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";

        /// <summary>
        /// Seeds a customer who can sign in with the password that SignedIn posts. When json is
        /// given, it is spliced in before the closing brace, so it must start with a comma, as the
        /// wish list test passes it.
        /// </summary>
        private static int Customer(string email, string json = "")
        {
            // The stored password is the MD5 of the plain text, the same form that registration is
            // checked to write.
            var id = Site.Insert("customer", $"{{\"Email\":\"{email}\",\"FirstName\":\"Léa\",\"LastName\":\"Gagnon\",\"Password\":\"{Oblelor.Security.UtilCrypto.ComputeMd5("motdepasse")}\"{json}}}");
            // Later queries select customers by the Email column, so that column is written
            // directly after the insert.
            Site.Scalar("update customer set Email = @e where id = @id", new SqlParameter("@e", email), new SqlParameter("@id", id));
            return id;
        }

        /// <summary>
        /// Returns a client whose cookie container carries the signed-in customer's session. Reuse
        /// that client for every request that needs the account.
        /// </summary>
        private static HttpClient SignedIn(string email)
        {
            var client = Site.Client(new CookieContainer());
            var response = WebForm.Post(client, "/fr/Login.aspx", new Dictionary<string, string> { ["txtEmail"] = email, ["txtPassword"] = "motdepasse" }, "cmdLoggin");
            // A redirect signals a successful login; a failed login would stay on the form and end
            // the test here.
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            return client;
        }

        /// <summary>
        /// taxCode picks the tax applied on the printable order: 'S' products are taxed and 'Z'
        /// ones are not, as the totals test shows.
        /// </summary>
        private static int Product(string title, decimal price, char taxCode, decimal shippingCost = 0) =>
            Site.Insert("Products", $"{{\"TitleFr\":\"{title}\",\"Price\":{price},\"TaxCode\":\"{taxCode}\",\"ShippingCost\":{shippingCost},\"IsTangible\":true}}");

        /// <summary>A web order of the customer with the status (1: New, a reservation), one line of the product per quantity given.</summary>
        private static int WebOrder(int idCustomer, int status, string delivery, params (int idProduct, int qty, decimal price)[] lines)
        {
            // Each tuple becomes one line object; for example (7, 2, 25m) gives
            // {"IdProduct":7,"Qty":2,"UnitPrice":25}.
            var json = string.Join(",", lines.Select(l => $"{{\"IdProduct\":{l.idProduct},\"Qty\":{l.qty},\"UnitPrice\":{l.price}}}"));
            // delivery is written unquoted, so callers pass a JSON literal such as "1" or "0".
            var id = Site.Insert("InternetOrder", $"{{\"IdCustomer\":{idCustomer},\"Status\":{status},\"IdStore\":1,\"Delivery\":{delivery},\"DateClientSent\":\"2026-03-02T10:00:00\",\"Lines\":[{json}]}}");
            // The status and customer columns are rewritten after the insert so the account page
            // and the link checks find the order under the intended customer and status.
            Site.Scalar("update InternetOrder set Status = @s, IdCustomer = @c where id = @id", new SqlParameter("@s", status), new SqlParameter("@c", idCustomer), new SqlParameter("@id", id));
            return id;
        }

        /// <summary>A sale of the point of sale to the customer: one line, paid cash.</summary>
        private static int Sale(int idCustomer, int idProduct, string desc, string json = "")
        {
            // json is spliced right after Type, so it must start with a comma. The figures agree
            // with each other: the subtotal of 30 plus taxes of 1.50 and 2.99 gives the total and
            // the cash payment of 34.49 that the printable test looks for.
            var id = Site.Insert("[Order]", $"{{\"Type\":1{json},\"IdCustomer\":{idCustomer},\"IdStore\":1,\"DateCreated\":\"2026-03-05T15:30:00\",\"Employee\":\"Marie\",\"Tax1\":1.50,\"Tax2\":2.99,\"Total\":34.49,\"Payment\":{{\"Amounts\":{{\"Cash\":34.49}}}},\"ShippingTracking\":\"7023210039414604\"}}");
            // Forces the columns the pages filter on, type 1 included, whatever Insert derived
            // from the JSON.
            Site.Scalar("update [Order] set type = 1, IdCustomer = @c, idStore = 1, DateCreated = @d where id = @id",
                new SqlParameter("@c", idCustomer), new SqlParameter("@d", new DateTime(2026, 3, 5)), new SqlParameter("@id", id));
            // The single line, 3 at 10 for 30, also carries a UTF-8 JSON data blob. Its Desc is
            // the text that the invoice and the account link are checked to show.
            Site.Scalar("insert into OrderLine (idOrder, idProduct, Qty, UnitPrice, SubTotal, data) values (@o, @p, 3, 10, 30, @data)",
                new SqlParameter("@o", id), new SqlParameter("@p", idProduct),
                new SqlParameter("@data", Encoding.UTF8.GetBytes($"{{\"IdProduct\":{idProduct},\"Qty\":3,\"UnitPrice\":10.0,\"SubTotal\":30.0,\"Tax1\":1.50,\"Tax2\":2.99,\"Desc\":\"{desc}\"}}")));
            return id;
        }

        /// <summary>
        /// The link the site gives for a web order. Tests rely on it carrying a "&amp;p=" part that
        /// authorises only that order.
        /// </summary>
        private static string WebOrderUrl(int id) => Pos.Shared.Util.GetWebUrl(id, false);

        /// <summary>
        /// The link for a sale, which holds "trans=1&amp;id=" and the sale id before its "&amp;p="
        /// part; the account test matches that shape.
        /// </summary>
        private static string SaleUrl(int id) => new Pos.Shared.Transaction { Id = id }.GetWebUrl(false);

        [Fact]
        public void PrintableOrderShowsTheWebOrderAndTheSaleAndItsPdf()
        {
            var idCustomer = Customer(Unique("imprime"));
            var idProduct = Product("Théière en fonte", 25m, 'S');
            // A reservation with status 1 and delivery "1". The printable page must show the order
            // heading, the product title and the customer's full name.
            var order = Site.Get(WebOrderUrl(WebOrder(idCustomer, 1, "1", (idProduct, 2, 25m))));
            var text = Site.Text(order);
            Assert.Contains("Commande en ligne", text);
            Assert.Contains("Théière en fonte", text);
            Assert.Contains("Léa Gagnon", text);

            var idSale = Sale(idCustomer, idProduct, "Tasse vendue au comptoir", ",\"Ext\":null"); // saved without extended data
            text = Site.Text(Site.Get(SaleUrl(idSale)));
            Assert.Contains("Facture #" + idSale, text);
            Assert.Contains("Tasse vendue au comptoir", text);
            Assert.Contains("Servi par Marie", text);
            // \D* lets a currency sign or spaces sit between the label and the amount, and [.,]
            // accepts either decimal mark.
            Assert.Matches("Comptant: \\D*34[.,]49", text);

            // The same signed link with filetype=pdf asks for the PDF form, which is named after
            // the sale id in the Content-Disposition header.
            var pdf = Site.Get(SaleUrl(idSale) + "&filetype=pdf");
            Assert.Equal("application/pdf", pdf.Content.Headers.ContentType.MediaType);
            Assert.Contains($"filename=\"{idSale}.pdf\"", pdf.Content.Headers.GetValues("Content-Disposition").First());
            using (var document = UglyToad.PdfPig.PdfDocument.Open(pdf.Content.ReadAsByteArrayAsync().Result))
            {
                // PdfPig extracts each page's text, and the pages are joined so that text on any
                // page matches.
                var pdfText = string.Join(" ", document.GetPages().Select(p => p.Text));
                Assert.Contains("Facture #" + idSale, pdfText);
                Assert.Contains("Tasse vendue au comptoir", pdfText);
            }
        }

        [Fact]
        public void PrintableOrderOpensOnlyWithTheLinkOfTheDayOrAnAdminPass()
        {
            const string expired = "Le lien de cette transaction a expiré";
            var idCustomer = Customer(Unique("acces"));
            var idProduct = Product("Bol à thé", 8m, 'S');
            var idOrder = WebOrder(idCustomer, 1, "1", (idProduct, 1, 8m));
            var idOther = WebOrder(idCustomer, 1, "1", (idProduct, 1, 8m));

            Assert.Contains("Bol à thé", Site.Text(Site.Get(WebOrderUrl(idOrder))));
            // Without the p part, the same order id is refused.
            Assert.Contains(expired, Site.Text(Site.Get("/POSViewOrder.aspx?id=" + idOrder)));
            var linkOfOther = WebOrderUrl(idOther);
            // Takes the "&p=..." tail of the other order's valid link and puts it on this id. The
            // page refuses it, so p is bound to the id it was made for.
            Assert.Contains(expired, Site.Text(Site.Get("/POSViewOrder.aspx?id=" + idOrder + linkOfOther.Substring(linkOfOther.IndexOf("&p=", StringComparison.Ordinal)))));
            var idSale = Sale(idCustomer, idProduct, "Bol vendu");
            // A sale id with trans=1 and no p is refused as well.
            Assert.Contains(expired, Site.Text(Site.Get("/POSViewOrder.aspx?trans=1&id=" + idSale)));

            // The point of sale's links carry the employee's password, encrypted with the key it shares with the site, until they expire.
            Site.SetSetting("_EncryptionKey", "clef-de-test");
            Site.Restart(); // the site reads the key at its start
            // A pass built with the right key but timed one minute in the past must be refused.
            var old = SignInTests.Link("clef-de-test", "employee", DateTime.Now.AddMinutes(-1));
            Assert.Contains(expired, Site.Text(Site.Get("/POSViewOrder.aspx?trans=1&id=" + idSale + "&pass=" + old)));
            // Text that is not a built pass is refused too.
            Assert.Contains(expired, Site.Text(Site.Get("/POSViewOrder.aspx?trans=1&id=" + idSale + "&pass=pas-un-lien")));
            var pass = SignInTests.Link("clef-de-test", "employee", DateTime.Now.AddHours(1));
            // Only a pass built with the right key and a time an hour ahead opens the sale.
            Assert.Contains("Bol vendu", Site.Text(Site.Get("/POSViewOrder.aspx?trans=1&id=" + idSale + "&pass=" + pass)));
        }

        [Fact]
        public void PrintableOrderTotalsTaxEachLineAtItsCodeAndTheShipping()
        {
            var idCustomer = Customer(Unique("taxes"));
            var taxable = Product("Lampe", 12.34m, 'S', shippingCost: 2m);
            var untaxed = Product("Livre", 5m, 'Z');
            // Two lines: a taxed lamp at 12.34 with 2.00 shipping and an untaxed book at 5.00, in
            // an order with delivery "0".
            var text = Site.Text(Site.Get(WebOrderUrl(WebOrder(idCustomer, 1, "0", (taxable, 1, 12.34m), (untaxed, 1, 5m)))));

            // Finds the element with the given id and takes the first amount with two decimals
            // after it, across line breaks. A comma becomes a dot so that French formatting
            // compares as "17.34".
            string Row(string id) => Regex.Match(text, "id=\"" + id + "\".*?(\\d+[.,]\\d\\d)", RegexOptions.Singleline).Groups[1].Value.Replace(',', '.');
            // 12.34 + 5.00 = 17.34.
            Assert.Equal("17.34", Row("rowSubTotalItem"));
            Assert.Equal("2.00", Row("rowTransport"));
            // TPS: 5 % of 12.34 + 2.00; TVQ: the rest of 14.975 % of it; the book (Z) is not taxed.
            Assert.Equal("0.72", Row("rowtps"));
            // 9.975 % of 14.34 is 1.430, shown as 1.43.
            Assert.Equal("1.43", Row("rowtvp"));
            // 17.34 + 2.00 + 0.72 + 1.43 = 21.49.
            Assert.Equal("21.49", Row("rowTotal"));
        }

        [Fact]
        public void AccountShowsReservationsAndOrdersAndUpdatesTheProfile()
        {
            // An anonymous visit to the account page redirects to login with action=Account.
            Assert.Equal("/fr/Login.aspx?action=Account", Site.Get("/fr/Account.aspx").Headers.Location.ToString());

            var email = Unique("compte");
            var idCustomer = Customer(email);
            var idProduct = Product("Sachet de thé vert", 4m, 'Z');
            var idReservation = WebOrder(idCustomer, 1, "1", (idProduct, 2, 4m));
            var idSale = Sale(idCustomer, idProduct, "Thé vendu");
            var client = SignedIn(email);

            var page = client.GetStringAsync("/fr/Account.aspx").Result;
            // The reservation appears as a signed printable link.
            Assert.Contains($"POSViewOrder.aspx?id={idReservation}&p=", page);
            // The sale, seeded with a shipment tracking number, brings the tracking element onto
            // the page.
            Assert.Contains("track-reperage", page);
            // Pulls the sale's signed link out of the page and follows it with the signed-in
            // client. It must open the sale rather than show the expired message.
            var link = Regex.Match(page, $"href=\"([^\"]*POSViewOrder.aspx\\?trans=1&id={idSale}&p=[^\"]*)\"").Groups[1].Value;
            Assert.Contains("Thé vendu", Site.Text(client.GetAsync(link).Result));

            // The keys are control IDs that WebForm.Post sends with the cmdModify button. txtNom
            // carries the last name, and "on" is what a browser sends for a ticked checkbox.
            var updated = WebForm.Post(client, "/fr/Account.aspx", new Dictionary<string, string>
            {
                ["txtFirstName"] = "Léa", ["txtNom"] = "Tremblay", ["txtEmail"] = email, ["txtPhone"] = "4185550101", ["chkNewsletter"] = "on",
            }, "cmdModify");
            Assert.Contains("Votre compte a été mis à jour.", Site.Text(updated));
            // Newsletter lives in its own column, while the name and phone land in the UTF-8 JSON
            // data.
            Assert.True((bool)Site.Scalar("select Newsletter from customer where id = @id", new SqlParameter("@id", idCustomer)));
            var data = Encoding.UTF8.GetString((byte[])Site.Scalar("select data from customer where id = @id", new SqlParameter("@id", idCustomer)));
            Assert.Contains("\"LastName\":\"Tremblay\"", data);
            Assert.Contains("\"Phone\":\"4185550101\"", data);
        }

        [Fact]
        public void RegistrationSignsInTheNewCustomerAndRefusesAnEmailAlreadyUsed()
        {
            var email = Unique("inscrit");
            var client = Site.Client(new CookieContainer());
            var fields = new Dictionary<string, string>
            {
                ["txtFirstName"] = "Paul", ["txtNom"] = "Roy", ["txtEmail"] = email, ["txtPhone"] = "5145550199", ["txtPassword"] = "s3cret", ["txtPasswordConfirm"] = "s3cret",
            };
            // The same cookie container receives the new session, so the account page afterwards
            // greets the new customer by name without a separate login.
            WebForm.Post(client, "/fr/Inscription.aspx", fields, "cmdSave");
            var data = Encoding.UTF8.GetString((byte[])Site.Scalar("select data from customer where Email = @e", new SqlParameter("@e", email)));
            // Registration stores the MD5 of the password, not the password itself.
            Assert.Contains("\"Password\":\"" + Oblelor.Security.UtilCrypto.ComputeMd5("s3cret") + "\"", data);
            Assert.Contains("Mon compte : Paul Roy", Site.Text(client.GetAsync("/fr/Account.aspx").Result));

            // A second registration with the same fields from a fresh client must be refused with
            // the already-used message and must leave only one customer row.
            var again = WebForm.Post(Site.Client(new CookieContainer()), "/fr/Inscription.aspx", fields, "cmdSave");
            Assert.Contains($"Le courriel {email} est déjà utilisé par un compte.", Site.Text(again));
            Assert.Equal(1, Site.Count("select count(*) from customer where Email = @e", new SqlParameter("@e", email)));
        }

        [Fact]
        public void NewsletterFormSubscribesAndUnsubscribesAndIsPrefilled()
        {
            var email = Unique("infolettre");
            // The e query parameter prefills the form's email box.
            Assert.Contains($"value=\"{email}\"", Site.Get("/fr/Inscription_Journal.aspx?e=" + email).Content.ReadAsStringAsync().Result);

            // lstChoice "true" subscribes. No customer had this address before, and casting a
            // missing row to bool would fail, so the select below shows the post leaves a customer
            // row with the flag set.
            var subscribed = WebForm.Post(Site.Client(), "/fr/Inscription_Journal.aspx", new Dictionary<string, string> { ["txtEmail"] = email, ["lstChoice"] = "true" }, "cmdSave");
            Assert.Contains("Vous êtes abonné à l'infolettre.", Site.Text(subscribed));
            Assert.True((bool)Site.Scalar("select Newsletter from customer where Email = @e", new SqlParameter("@e", email)));

            // "false" clears the flag on that same row.
            WebForm.Post(Site.Client(), "/fr/Inscription_Journal.aspx", new Dictionary<string, string> { ["txtEmail"] = email, ["lstChoice"] = "false" }, "cmdSave");
            Assert.False((bool)Site.Scalar("select Newsletter from customer where Email = @e", new SqlParameter("@e", email)));

            // The campaign recipient row points by IdUser to a customer whose address differs from
            // the row's own. The ref link must prefill the customer's current address, not the
            // recipient row's.
            var recipientEmail = Unique("campagne");
            var idRecipient = Guid.NewGuid();
            Site.Scalar("insert into CampaignRecipients (IdUnique, IdUser, Email) values (@g, @u, 'ancien@example.com')",
                new SqlParameter("@g", idRecipient), new SqlParameter("@u", Customer(recipientEmail)));
            Assert.Contains($"value=\"{recipientEmail}\"", Site.Get("/fr/Inscription_Journal.aspx?ref=" + idRecipient).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void WishListOfTheSignedInCustomerIsSharedByItsCode()
        {
            var email = Unique("souhaits");
            var idProduct = Product("Couverture de laine", 89m, 'S');
            // The wish list maps the product id to a default date.
            var idCustomer = Customer(email, $",\"Wishlist\":{{\"{idProduct}\":\"0001-01-01T00:00:00\"}}");
            // Without a code, the signed-in customer is redirected to the list under its code.
            var mine = SignedIn(email).GetAsync("/fr/POS_VoirList.aspx").Result;
            // The code is read after the visit, from the customer's WishListCode column, and must
            // match the redirect.
            var code = (string)Site.Scalar("select WishListCode from customer where id = @id", new SqlParameter("@id", idCustomer));
            Assert.Equal("/fr/POS_VoirList.aspx?code=" + code, mine.Headers.Location.ToString());

            // Anyone holding the code can open the list, without signing in.
            var shared = Site.Text(Site.Get("/fr/POS_VoirList.aspx?code=" + code));
            Assert.Contains("Liste de souhaits Léa Gagnon", shared);
            Assert.Contains("Couverture de laine", shared);

            // An unknown code shows the no-longer-exists message.
            Assert.Contains("Cette liste cadeaux n'existe plus", Site.Text(Site.Get("/fr/POS_VoirList.aspx?code=" + Guid.NewGuid())));
            // An anonymous visitor without a code is sent to login with action=Wishlish.
            Assert.Equal("/fr/Login.aspx?action=Wishlish", Site.Get("/fr/POS_VoirList.aspx").Headers.Location.ToString());
        }

        [Fact]
        public void CheckoutShellPageOpens()
        {
            // The checkout page is a shell; it must load and point to the point-of-sale checkout
            // page.
            var page = Site.Get("/fr/caisse.aspx");
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Contains("/fr/POS_Caisse.aspx", Site.Text(page));
        }
    }
}
