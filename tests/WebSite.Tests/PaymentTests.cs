/*
 * Tests the shop's checkout end to end against the running site. Each test builds its own
 * products, customer and saved order through Site.Insert, then drives the pages and the
 * /ajax/payment/pay endpoint with the "ido" cookie that Cart sets. Results are checked in three
 * places: the HTML, the payment view JSON that View cuts out of the payment page, and the order's
 * stored JSON that Data reads back. Tests that change shared site state (stores, settings) put it
 * back in a finally block, so later tests see the site as it was.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The cart summary, the payment (gift cards, the card gateway's stand-in, modes paid later), the confirmation and the PayPal button.</summary>
    public class PaymentTests
    {
        /// <summary>
        /// Eight hex characters of a fresh GUID, used to make codes, titles, emails and gift card
        /// numbers unique per run, so tests never collide with rows left by earlier runs.
        /// </summary>
        private static string NewKey() => Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// The JSON is built by concatenation, so the title must not contain a quote or backslash.
        /// The extra text is spliced in raw before the closing brace, so it must start with a
        /// comma, as in ",\"TaxCode\":\"Z\"". It returns the new product's id.
        /// </summary>
        private static int NewProduct(string title, string price, string extra = "") =>
            Site.Insert("products", "{\"Code\":\"P" + NewKey() + "\",\"TitleFr\":\"" + title + "\",\"Price\":" + price + ",\"Type\":0" + extra + "}");

        private static string NewEmail() => "client-" + NewKey() + "@example.com";

        /// <summary>
        /// The address and phone given here are what the PayPal button test expects back: the
        /// formatted address and the digits-only phone.
        /// </summary>
        private static int NewCustomer(string email) => Site.Insert("customer", "{\"Email\":\"" + email + "\",\"FirstName\":\"Paule\",\"LastName\":\"Payeur\","
            + "\"Address1\":\"1 rue du Port\",\"City\":\"Laval\",\"PostalCode\":\"H7A 1A1\",\"Province\":\"Québec\",\"ProvinceCode\":\"QC\",\"CountryCode\":\"CA\",\"Phone\":\"(450) 555-0101\"}");

        /// <summary>
        /// The unit price is written into the cart as given; the summary test relies on the site
        /// replacing it with the product's real price.
        /// </summary>
        private static string Line(int idProduct, int qty, string unitPrice) => "{\"IdProduct\":" + idProduct + ",\"Qty\":" + qty + ",\"UnitPrice\":" + unitPrice + "}";

        /// <summary>A saved cart, and the cookie "ido" that brings it back to a new visitor.</summary>
        private static int Cart(string json, out CookieContainer cookies)
        {
            // The order row's id is what the site reads from the "ido" cookie to restore the cart
            // for a visitor who has no session.
            var id = Site.Insert("InternetOrder", json);
            cookies = new CookieContainer();
            // The cookie is scoped to Site.Url, so any client built on this container sends it on
            // every request to the site.
            cookies.Add(new Uri(Site.Url), new Cookie("ido", id.ToString()));
            return id;
        }

        /// <summary>
        /// The data column holds the row's JSON as UTF-8 bytes; tests search this text for exact
        /// fragments such as "\"Qty\":2.0", so they depend on how the site serializes numbers.
        /// </summary>
        private static string Data(string table, int id) =>
            Encoding.UTF8.GetString((byte[])Site.Scalar($"select data from {table} where id = @id", new SqlParameter("@id", id)));

        /// <summary>The payment view the payment page hands its script (_viewPayment).</summary>
        private static JObject View(HttpClient client)
        {
            var html = client.GetStringAsync("/fr/paymentPage.aspx").Result;
            // The view is the JSON literal assigned to _viewPayment in an inline script; Ordinal
            // comparison keeps culture rules out of the search.
            var at = html.IndexOf("var _viewPayment = ", StringComparison.Ordinal);
            Assert.True(at >= 0, "no payment view in the page");
            // JObject.Load reads one complete object and stops, so the rest of the script after
            // the literal is ignored.
            return JObject.Load(new JsonTextReader(new StringReader(html.Substring(at + "var _viewPayment = ".Length))));
        }

        /// <summary>
        /// The body is the JSON the payment script would send: a GiftCardNumber to apply a card, or
        /// a Method with optional Card details.
        /// </summary>
        private static HttpResponseMessage Pay(HttpClient client, string json) =>
            client.PostAsync("/ajax/payment/pay", new StringContent(json, Encoding.UTF8, "application/json")).Result;

        private static JObject Answer(HttpResponseMessage response) => JObject.Parse(response.Content.ReadAsStringAsync().Result);

        /// <summary>
        /// Each gift card is one row with its starting amount; Scalar is used only to run the
        /// insert.
        /// </summary>
        private static void NewGiftCard(string number, decimal amount) =>
            Site.Scalar("insert into gift (number, amount, [date]) values (@n, @a, getdate())", new SqlParameter("@n", number), new SqlParameter("@a", amount));

        /// <summary>
        /// The balance is the sum of every row for the number, so a test can see a card's use
        /// through the total alone; with no rows, Convert.ToDecimal turns the DBNull into 0.
        /// </summary>
        private static decimal GiftBalance(string number) => Convert.ToDecimal(Site.Scalar("select sum(amount) from gift where number = @n", new SqlParameter("@n", number)));

        [Fact]
        public void CartSummaryRecalculatesTheOrderAndRemovesWhatCanNoLongerBeOrdered()
        {
            var key = NewKey();
            var idStore = Site.Scalar("select [value] from settings where [key] = 'DefaultStore'");
            // Only this product has inventory, five units in the default store, so it is the one
            // line the summary can ship right away.
            var inStock = NewProduct("Bougie", "10", ",\"Inventories\":{\"" + idStore + "\":{\"Qty\":5}}");
            var outOfStock = NewProduct("Lampe", "20");
            // The key in the title makes the removal message unique to this run.
            var hidden = NewProduct("Vase " + key, "5", ",\"NotDisplayWebSite\":true");
            var deleted = NewProduct("Pot", "4");
            // The product is deleted after its id is known, so the cart points at a product that
            // no longer exists.
            Site.Scalar("delete from products where id = @id", new SqlParameter("@id", deleted));
            // The in-stock line is saved at a unit price of 1 while the product costs 10, so the
            // summary must reprice it: 2 x 10 = 20, the row the regex checks.
            var id = Cart("{\"Lines\":[" + Line(deleted, 1, "4") + "," + Line(inStock, 2, "1") + "," + Line(outOfStock, 1, "20") + "," + Line(hidden, 1, "5") + "]}", out var cookies);

            var html = Site.Text(Site.Get("/fr/POS_Sommaire.aspx", cookies));

            // The hidden product is removed with a message. The deleted one is removed as well
            // (checked below in the stored order), but no message for it is asserted.
            Assert.Contains($"Vase {key} ne peut plus être commandé et a été retiré de votre panier.", html);
            // The product without inventory stays in the cart; it only brings the notice that
            // shipping waits for every product.
            Assert.Contains("Votre commande sera expédiée lorsque tous les produits seront disponibles.", html);
            Assert.Matches("<td>Bougie</td><td>2</td><td>[^<]*10.00</td><td>[^<]*20.00</td>", html);
            var order = Data("InternetOrder", id);
            Assert.Contains($"\"IdProduct\":{inStock},\"Qty\":2.0,\"UnitPrice\":10.0", order);
            Assert.DoesNotContain($"\"IdProduct\":{hidden}", order);
            Assert.DoesNotContain($"\"IdProduct\":{deleted}", order);

            // Status is set both in the column and in the JSON, so whichever one the summary reads
            // marks the order completed.
            Site.Scalar("update InternetOrder set Status = 1, data = @d where id = @id",
                new SqlParameter("@d", Encoding.UTF8.GetBytes(order.Replace("\"Status\":0", "\"Status\":1"))), new SqlParameter("@id", id));
            // A completed order can no longer be summarized, so the visitor is redirected to its
            // confirmation.
            Assert.Equal("/fr/Confirmation.aspx", Site.Get("/fr/POS_Sommaire.aspx", cookies).Headers.Location.ToString());

            // Without the cookie no order is found, and the summary shows an empty cart.
            Assert.Contains("Votre panier est vide.", Site.Text(Site.Get("/fr/POS_Sommaire.aspx")));
        }

        [Fact]
        public void CartSummaryPicksUpAnOrderToShipWhileNoStoreShips()
        {
            // Every store's JSON is saved first, so the finally block can write the exact original
            // back.
            var stores = new List<KeyValuePair<int, string>>();
            using (var c = new SqlConnection(Site.Db))
            {
                c.Open();
                using (var r = new SqlCommand("select id, data from stores", c).ExecuteReader())
                {
                    while (r.Read())
                    {
                        stores.Add(new KeyValuePair<int, string>(r.GetInt32(0), Encoding.UTF8.GetString((byte[])r[1])));
                    }
                }
            }
            // The change receives each store's saved JSON and returns the JSON to write; passing
            // the identity writes the original back.
            void SetStores(Func<string, string> change)
            {
                foreach (var store in stores)
                {
                    Site.Scalar("update stores set data = @d where id = @id", new SqlParameter("@d", Encoding.UTF8.GetBytes(change(store.Value))), new SqlParameter("@id", store.Key));
                }
            }
            // The cart asks for delivery (Delivery 0) before any store stops shipping.
            var id = Cart("{\"Delivery\":0,\"Lines\":[" + Line(NewProduct("Bol", "7"), 1, "7") + "]}", out var cookies);
            // With no store doing inventory for shipping, the summary must hide the shipping row
            // and switch the order to pickup (Delivery 1).
            SetStores(data => data.Replace("\"InventoryForShipping\":true", "\"InventoryForShipping\":false"));
            try
            {
                var html = Site.Text(Site.Get("/fr/POS_Sommaire.aspx", cookies));
                Assert.Contains("$('#rowSummaryShip').hide();", html);
                Assert.Contains("\"Delivery\":1", Data("InternetOrder", id));
            }
            finally
            {
                // This runs even when an assert fails, so the other tests still find stores that
                // ship.
                SetStores(data => data);
            }
        }

        [Fact]
        public void CheckoutRemovesAGiftCardAndLeadsToThePaymentOfTheOrder()
        {
            var key = NewKey();
            // Two cups at 8 with tax code Z, picked up, make 16 with no tax or shipping; two gift
            // cards of 2 and 3 are already on the order.
            var id = Cart("{\"Delivery\":1,\"Lines\":[" + Line(NewProduct("Tasse", "8", ",\"TaxCode\":\"Z\""), 2, "8") + "],"
                + "\"GiftCards\":[{\"Number\":\"A" + key + "\",\"Amount\":2},{\"Number\":\"B" + key + "\",\"Amount\":3}]}", out var cookies);
            var client = Site.Client(cookies);

            // Removing a card redirects back to the checkout's gift card section and saves the
            // order without it.
            var removed = client.GetAsync("/fr/POS_Caisse.aspx?removeGift=A" + key).Result;
            Assert.Equal("/fr/POS_Caisse.aspx#giftCardsActive", removed.Headers.Location.ToString());
            Assert.DoesNotContain("A" + key, Data("InternetOrder", id));

            // Posting the checkout form with cmdComplete records the customer's details and sends
            // the visitor on to payment.
            var posted = WebForm.Post(client, "/fr/POS_Caisse.aspx", new Dictionary<string, string>
            {
                ["fname"] = "Louis", ["lname"] = "Caissier", ["email"] = NewEmail(), ["phone"] = "5145550000",
                ["txtAddress1"] = "3 rue Ontario", ["txtCity"] = "Montréal", ["zip"] = "H2X 1X1",
            }, "cmdComplete");
            Assert.Equal("/fr/paymentPage.aspx", posted.Headers.Location.ToString());

            var view = View(client);
            Assert.Equal(id, (int)view["Order"]["Id"]);
            // 16 minus the remaining card of 3 leaves 13 to pay, which shows card A's 2 is no
            // longer counted.
            Assert.Equal(13m, (decimal)view["TotalToPaid"]);
            Assert.Equal("B" + key, (string)view["GiftCards"].Single()["Number"]);
        }

        [Fact]
        public void GiftCardsCoveringTheTotalCompleteTheOrderAndSendTheConfirmation()
        {
            var key = NewKey();
            var email = NewEmail();
            var idCustomer = NewCustomer(email);
            // One frame at 10, picked up, comes to 11.50 to pay once taxes are added.
            var id = Cart("{\"IdCustomer\":" + idCustomer + ",\"Delivery\":1,\"Lines\":[" + Line(NewProduct("Cadre", "10"), 1, "10") + "]}", out var cookies);
            NewGiftCard("G1" + key, 5);
            NewGiftCard("G2" + key, 20);
            var client = Site.Client(cookies);
            Assert.Equal(11.5m, (decimal)View(client)["TotalToPaid"]);

            // Card G1 holds 5, so 11.50 - 5 leaves 6.50.
            var first = Answer(Pay(client, "{\"GiftCardNumber\":\"G1" + key + "\"}"));
            Assert.Equal(6.5m, (decimal)first["TotalToPaid"]);
            // Applying the same card twice is refused with a 400 and a message; the order stays
            // unpaid (Status 0).
            var again = Pay(client, "{\"GiftCardNumber\":\"G1" + key + "\"}");
            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
            Assert.Contains("déjà appliquée", (string)Answer(again)["Error"]);
            Assert.Equal(0, Site.Count("select Status from InternetOrder where id = @id", new SqlParameter("@id", id)));

            // G2 holds 20, more than the 6.50 left, so it completes the order, and the answer
            // gives the confirmation URL.
            var paid = Answer(Pay(client, "{\"GiftCardNumber\":\"G2" + key + "\"}"));
            Assert.Equal("/fr/Confirmation.aspx?id=" + id, (string)paid["RedirectUrl"]);
            Assert.Equal(1, Site.Count("select Status from InternetOrder where id = @id", new SqlParameter("@id", id)));
            Assert.Contains("\"PaymentMode\":\"GiftCard\"", Data("InternetOrder", id));
            // G1 gave all of its 5 and G2 gave 6.50 of 20, leaving 13.50.
            Assert.Equal(0m, GiftBalance("G1" + key));
            Assert.Equal(13.5m, GiftBalance("G2" + key));
            // The customer record remembers the order, which is how a later confirmation page
            // without an id finds it.
            Assert.Contains("\"LastCompletedOrderOnline\":" + id, Data("customer", idCustomer));
            var mails = Site.MailLog();
            // Carriage returns are removed so the expected text can use "\n" whatever line endings
            // the mail log has.
            Assert.Contains($"To: {email}'\nb'Subject: Confirmation de votre commande C{id}'", mails.Replace("\r", ""));

            Assert.Contains($"Commande C{id}", Site.Text(client.GetAsync((string)paid["RedirectUrl"]).Result));
            // A visitor without the cart cookie has no order to pay, so the payment page sends
            // them to the cart summary.
            Assert.Equal("/fr/POS_Sommaire.aspx", Site.Get("/fr/paymentPage.aspx").Headers.Location.ToString());
        }

        [Fact]
        public void ConfirmationAfterAReloadShowsTheCustomersLastCompletedOrder()
        {
            var idCustomer = NewCustomer(NewEmail());
            // The order is saved as already completed and paid by Interac transfer, with no
            // payment step.
            var id = Cart("{\"IdCustomer\":" + idCustomer + ",\"Status\":1,\"PaymentMode\":\"InteracTransfer\",\"Lines\":[" + Line(NewProduct("Miroir", "40"), 1, "40") + "]}", out var cookies);
            // The field is appended to the customer's JSON by replacing its closing brace.
            Site.Scalar("update customer set data = @d where id = @id", new SqlParameter("@id", idCustomer),
                new SqlParameter("@d", Encoding.UTF8.GetBytes(Data("customer", idCustomer).Replace("}", ",\"LastCompletedOrderOnline\":" + id + "}"))));

            // No id is given in the URL, so the page has to find the order through the customer's
            // LastCompletedOrderOnline.
            var html = Site.Text(Site.Get("/fr/Confirmation.aspx", cookies));

            Assert.Contains($"<h2>Commande C{id}</h2>", html);
            Assert.Contains("Mode de paiement: Virement Interac", html);
            Assert.Contains("var _order = {", html);
        }

        [Fact]
        public void PayPalButtonShowsTheAmountTheAddressAndTheGatewaysClientToken()
        {
            var idCustomer = NewCustomer(NewEmail());
            // Three cushions at 10, picked up: 30 plus tax at the combined rate in the totals test
            // (14.975 % + 5 % = 19.975 %) is 35.9925, shown as 34.49 only if the federal part is
            // left out, so the amount asserted is 30 x 1.14975 = 34.4925 rounded.
            Cart("{\"IdCustomer\":" + idCustomer + ",\"Delivery\":1,\"Lines\":[" + Line(NewProduct("Coussin", "10"), 3, "10") + "]}", out var cookies);

            var html = Site.Text(Site.Get("/PayPalButton.aspx", cookies));

            // The amount is printed with two decimals and no currency sign.
            Assert.Contains("<span id=\"amount\">34.49</span>", html);
            Assert.Contains("Paule Payeur<br />1 rue du Port<br />Laval (Québec) H7A 1A1", html);
            // The phone is sent as digits only: "(450) 555-0101" becomes 4505550101.
            Assert.Contains("\"postalCode\":\"H7A 1A1\",\"state\":\"QC\",\"phone\":\"4505550101\"", html);
            // The regex only checks that a base64-looking token of at least 20 characters is
            // present, never its value.
            Assert.Matches("data-env=\"production\" data-client-token=\"[A-Za-z0-9+/]{20,}=*\"", html);
        }

        [Fact]
        public void OrderTotalsAddTheShippingAndEachProductsTaxesAndTakeOffTheGiftCards()
        {
            // Product shipping costs count per unit, and only for tangible products: the chairs
            // give 2 x 2 = 4, and the service's 9 is never added.
            var standard = NewProduct("Chaise", "10", ",\"ShippingCost\":2");
            var federal = NewProduct("Livre", "20", ",\"TaxCode\":\"F\"");
            var service = NewProduct("Montage", "5", ",\"TaxCode\":\"Z\",\"IsTangible\":false,\"ShippingCost\":9");
            var lines = "\"Lines\":[" + Line(standard, 2, "10") + "," + Line(federal, 1, "20") + "," + Line(service, 1, "5") + "]";
            var idCustomer = NewCustomer(NewEmail());

            Cart("{\"IdCustomer\":" + idCustomer + ",\"Delivery\":0," + lines + ",\"GiftCards\":[{\"Number\":\"X\",\"Amount\":10}]}", out var shipped);
            var order = View(Site.Client(shipped));
            // 2 x 10 + 20 + 5 = 45.
            Assert.Equal(45m, (decimal)order["Order"]["SubTotalItem"]);
            Assert.Equal(4m, (decimal)order["Order"]["ShippingCost"]);
            Assert.Equal(4.59m, (decimal)order["Order"]["Taxes"]); // 20 x 14.975 % + 20 x 5 % + 4 of shipping x 14.975 %
            // 45 + 4 shipping + 4.59 taxes = 53.59; taking off the 10 gift card leaves 43.59.
            Assert.Equal(53.59m, (decimal)order["Order"]["Total"]);
            Assert.Equal(43.59m, (decimal)order["TotalToPaid"]);

            // The same lines picked up: no shipping, taxes 2.995 + 1.00 = 3.995 round to 4.00, so
            // 45 + 4 = 49. The 60 card covers it, and the amount to pay stops at 0 rather than
            // going negative.
            Cart("{\"IdCustomer\":" + idCustomer + ",\"Delivery\":1," + lines + ",\"GiftCards\":[{\"Number\":\"Y\",\"Amount\":60}]}", out var pickedUp);
            order = View(Site.Client(pickedUp));
            Assert.Equal(0m, (decimal)order["Order"]["ShippingCost"]);
            Assert.Equal(49m, (decimal)order["Order"]["Total"]);
            Assert.Equal(0m, (decimal)order["TotalToPaid"]);
        }

        [Fact]
        public void ADeclinedCardOrAModeNotOfferedLeavesTheOrderUnpaid()
        {
            var id = Cart("{\"IdCustomer\":" + NewCustomer(NewEmail()) + ",\"Lines\":[" + Line(NewProduct("Tapis", "30"), 1, "30") + "]}", out var cookies);
            var client = Site.Client(cookies);

            // The card number is one the payment gateway declines; the error text begins with the
            // gateway's DECLINE.
            var declined = Pay(client, "{\"Method\":\"CreditCardVisa\",\"Card\":{\"Name\":\"Paule Payeur\",\"Number\":\"4123450131003312\",\"Year\":\"2030\",\"Month\":\"12\",\"Cvv\":\"123\"}}");
            Assert.Equal(HttpStatusCode.BadRequest, declined.StatusCode);
            Assert.StartsWith("DECLINE", (string)Answer(declined)["Error"]);
            // PayPal is paid through its own button page, so this endpoint refuses it with a
            // message.
            var notOffered = Pay(client, "{\"Method\":\"PayPal\"}");
            Assert.Equal("Ce mode de paiement n'est pas offert ici.", (string)Answer(notOffered)["Error"]);

            Assert.Equal(0, Site.Count("select Status from InternetOrder where id = @id", new SqlParameter("@id", id)));
            Assert.DoesNotContain("\"PaymentMode\":\"", Data("InternetOrder", id));
            // After both failures the payment page still shows the same open order, so the visitor
            // can try again.
            Assert.Equal(id, (int)View(client)["Order"]["Id"]);
        }

        [Fact]
        public void ModesTheSettingsOfferArePaidLaterAndTheConfirmationSendsThePurchaseEvent()
        {
            // These settings add Amex, Net 30 and Interac transfer to the offered modes and turn
            // on the Facebook pixel.
            var settings = new Dictionary<string, string>
            {
                ["_PaymentInteractEmail"] = "virement@example.com", ["_AcceptPaymentAmex"] = "true", ["_AcceptPaymentNet30Days"] = "true", ["FacebookPixel"] = "123456",
            };
            foreach (var setting in settings)
            {
                Site.SetSetting(setting.Key, setting.Value);
            }
            // The site reads its settings again only on a restart.
            Site.Restart();
            try
            {
                var id = Cart("{\"IdCustomer\":" + NewCustomer(NewEmail()) + ",\"Delivery\":1,\"Lines\":[" + Line(NewProduct("Horloge", "10"), 1, "10") + "]}", out var cookies);
                var client = Site.Client(cookies);

                var view = View(client);
                // The order of the modes is asserted as well as which ones there are.
                Assert.Equal(new[] { "Visa", "MasterCard", "American Express", "Virement Interac", "Net 30 jours" }, view["PaymentModes"].Select(m => (string)m["Name"]));
                // The message names the transfer address, the amount (10 plus taxes = 11.50) and
                // the order number.
                Assert.Matches($"virement@example.com de [^ ]*11.50[^ ]* avec le numéro de commande C{id}", (string)view["InteracTransferMessage"]);

                // Interac transfer is paid later, so choosing it completes the order at once with
                // that payment mode recorded.
                var paid = Answer(Pay(client, "{\"Method\":\"InteracTransfer\"}"));
                Assert.Equal("/fr/Confirmation.aspx?id=" + id, (string)paid["RedirectUrl"]);
                Assert.Equal(1, Site.Count("select Status from InternetOrder where id = @id", new SqlParameter("@id", id)));
                Assert.Contains("\"PaymentMode\":\"InteracTransfer\"", Data("InternetOrder", id));
                // The confirmation reports the purchase to the pixel with the order total.
                Assert.Contains("fbq('track', 'Purchase', { value: 11.50, currency:'CAD' });", client.GetStringAsync((string)paid["RedirectUrl"]).Result);
            }
            finally
            {
                foreach (var setting in settings)
                {
                    // Setting each to null clears it, and the restart drops it from the running
                    // site.
                    Site.SetSetting(setting.Key, null);
                }
                Site.Restart();
            }
        }
    }
}
