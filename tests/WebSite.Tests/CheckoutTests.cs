/*
 * Drives the checkout page end to end. Each test makes a cart row and hands its id to the site in
 * the ido cookie, then posts the page's form with the cmdComplete button. It then reads the saved
 * customer and order back from their JSON data columns. The cases are a plain checkout, a checkout
 * to another shipping address (which needs a transport setting and a restart first), a refused
 * checkout for an e-mail that already has an account, and the redirect an empty cart gets.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Text;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The checkout page (POS_Caisse): the customer's details saved with the cart, then the payment page.</summary>
    public class CheckoutTests
    {
        /// <summary>
        /// Makes a cart in InternetOrder with the product whose code is DiversTaxable and returns
        /// cookies carrying the new row's id as ido. With qty 2 the data is
        /// {"Lines":[{"IdProduct":n,"Qty":2}]}; with qty 0 the list stays empty, which is how the
        /// last test gets an empty cart.
        /// </summary>
        private static CookieContainer CartCookie(int qty)
        {
            var idProduct = (int)Site.Scalar("select id from products where code = 'DiversTaxable'");
            var lines = qty == 0 ? "" : "{\"IdProduct\":" + idProduct + ",\"Qty\":" + qty + "}";
            var idCart = Site.Insert("InternetOrder", "{\"Lines\":[" + lines + "]}");
            var cookies = new CookieContainer();
            cookies.Add(new System.Uri(Site.Url), new Cookie("ido", idCart.ToString()));
            return cookies;
        }

        /// <summary>
        /// Reads a row's data column, stored as UTF-8 JSON bytes, as text so tests can check fields
        /// with Contains. The table and column go into the SQL as written; only the value is a
        /// parameter.
        /// </summary>
        private static string Data(string table, string where, object value) =>
            Encoding.UTF8.GetString((byte[])Site.Scalar($"select data from {table} where {where} = @v", new SqlParameter("@v", value)));

        [Fact]
        public void CheckoutSavesTheCustomerAndGoesToPayment()
        {
            var client = Site.Client(CartCookie(2));
            // The comment field holds angle brackets so the test can check they are stored
            // unchanged and only escaped when the order is shown.
            var response = WebForm.Post(client, "/fr/POS_Caisse.aspx", new Dictionary<string, string>
            {
                ["fname"] = "Jeanne", ["lname"] = "Tremblay", ["email"] = "jeanne@example.com", ["phone"] = "5145550000",
                ["txtAddress1"] = "1 rue Principale", ["txtCity"] = "Montréal", ["zip"] = "H1H 1H1", ["txtComment"] = "Sonner deux fois <porte du garage>",
            }, "cmdComplete");

            Assert.Equal("/fr/paymentPage.aspx", response.Headers.Location.ToString());
            var idCustomer = Site.Count("select id from customer where Email = 'JEANNE@example.com'");
            Assert.Contains("\"LastName\":\"Tremblay\"", Data("customer", "id", idCustomer));
            var order = Data("InternetOrder", "IdCustomer", idCustomer);
            Assert.Contains("\"Notes\":\"Sonner deux fois <porte du garage>\"", order);
            Assert.Contains("\"SourceWeb\":true", order);
            Assert.Contains("\"Region\":\"Québec\",\"RegionCode\":\"QC\"", order);
            // The printable order shows the customer's note as text.
            var idOrder = Site.Count("select id from InternetOrder where IdCustomer = @c", new SqlParameter("@c", idCustomer));
            // The note's < and > come back as &lt; and &gt;, so the printable page shows them as
            // text rather than markup.
            Assert.Contains("Sonner deux fois &lt;porte du garage&gt;", Site.Get(Pos.Shared.Util.GetWebUrl(idOrder, false)).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void CheckoutToAnotherAddressKeepsItAndTheNextVisitOpensIt()
        {
            // Uses a transport schedule that allows shipping, so the other-address choice is
            // offered; the restart makes the site take the new setting.
            Site.SetSetting("_TransportSchedules", "[{\"ShippedCanBe\":true}]");
            Site.Restart();
            try
            {
                var client = Site.Client(CartCookie(1));
                WebForm.Post(client, "/fr/POS_Caisse.aspx", new Dictionary<string, string>
                {
                    ["fname"] = "Lou", ["lname"] = "Colis", ["email"] = "lou.colis@example.com", ["phone"] = "1", ["txtAddress1"] = "3 rue", ["txtCity"] = "Gaspé", ["zip"] = "G4X",
                    ["shipping"] = "radShippingAddressDifferent", ["txtShipAddress1"] = "9 chemin du Quai", ["txtShipCity"] = "Percé", ["txtShipPostalCode"] = "G0C",
                }, "cmdComplete");
                var idCustomer = Site.Count("select id from customer where Email = 'lou.colis@example.com'");
                Assert.Contains("\"IsShipAddressDifferent\":true", Data("customer", "id", idCustomer));
                Assert.Contains("\"HasShippingAddress\":true", Data("InternetOrder", "IdCustomer", idCustomer));
                // Reopening the page with the same cookies emits the script that selects the
                // other-address option again, from the choice saved on the customer.
                Assert.Contains("$('#radShippingAddressDifferent').click();", client.GetStringAsync("/fr/POS_Caisse.aspx").Result);
            }
            finally
            {
                // Runs even when an assertion fails, clearing the setting and restarting so later
                // tests see the site without the schedule.
                Site.SetSetting("_TransportSchedules", null);
                Site.Restart();
            }
        }

        [Fact]
        public void CheckoutOfAKnownEmailWithoutSigningInIsRefusedAndAnEmptyCartGoesBack()
        {
            // The existing account is inserted first and its Email column set directly, so the
            // column the counts below query holds the address.
            var known = Site.Insert("customer", "{\"Email\":\"connu@example.com\",\"FirstName\":\"Ancien\"}");
            Site.Scalar("update customer set Email = 'connu@example.com' where id = @id", new SqlParameter("@id", known));
            var client = Site.Client(CartCookie(1));
            var refused = WebForm.Post(client, "/fr/POS_Caisse.aspx", new Dictionary<string, string>
            {
                ["fname"] = "Nouveau", ["lname"] = "Nom", ["email"] = "Connu@Example.com", ["phone"] = "1", ["txtAddress1"] = "2 rue", ["txtCity"] = "Laval", ["zip"] = "H7A",
            }, "cmdComplete");
            Assert.Contains("Le courriel Connu@Example.com est déjà utilisé par un compte.", Site.Text(refused));
            // The refusal leaves the old account as it was: still one customer with that address,
            // the old first name kept, and no order linked to it.
            Assert.Equal(1, Site.Count("select count(*) from customer where Email = 'connu@example.com'"));
            Assert.Contains("\"FirstName\":\"Ancien\"", Data("customer", "id", known));
            Assert.Equal(0, Site.Count("select count(*) from InternetOrder where IdCustomer = @c", new SqlParameter("@c", known)));

            // A cart with no lines is redirected to the summary page instead of being shown the
            // checkout form.
            Assert.Equal("/fr/POS_Sommaire.aspx", Site.Client(CartCookie(0)).GetAsync("/fr/POS_Caisse.aspx").Result.Headers.Location.ToString());
        }
    }
}
