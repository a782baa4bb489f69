/*
 * Posts to the cart endpoint with cookie-aware clients, then checks both the JSON it answers and
 * the InternetOrder row it writes. The "ido" cookie holds that order's id, and that cookie alone
 * is enough to find the same cart again from another cookie container.
 */
using System;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The add to cart of the product cards and pages (ajax/cart/add), and the cart it fills.</summary>
    public class AddToCartTests
    {
        /// <summary>
        /// Each product gets a fresh code from a GUID. extra is spliced in before the closing
        /// brace, so it must start with a comma.
        /// </summary>
        private static int NewProduct(string extra) =>
            Site.Insert("products", "{\"Code\":\"C" + Guid.NewGuid().ToString("N").Substring(0, 8) + "\",\"TitleFr\":\"Emballage\",\"Price\":5.5,\"Type\":1" + extra + "}");

        [Fact]
        public void AddToCartPutsTheProductInTheSavedCartThatTheCookieBringsBack()
        {
            var id = NewProduct("");
            var cookies = new CookieContainer();
            var client = Site.Client(cookies);

            client.PostAsync($"/ajax/cart/add?id={id}&qty=2", null).Result.EnsureSuccessStatusCode();
            // The first post adds 2 and this one adds one more by default: 3 items at 5.5 give
            // 16.5.
            var answer = client.PostAsync($"/ajax/cart/add?id={id}", null).Result.Content.ReadAsStringAsync().Result;

            Assert.Contains("\"NbItems\":3,\"SubTotalItem\":16.5", answer);
            var idOrder = cookies.GetCookies(new Uri(Site.Url))["ido"].Value;
            var order = Encoding.UTF8.GetString((byte[])Site.Scalar("select data from InternetOrder where id = @id", new SqlParameter("@id", int.Parse(idOrder))));
            // Qty 3.0 in a single line shows the second add is merged into the existing line
            // rather than appended.
            Assert.Contains($"\"Lines\":[{{\"IdProduct\":{id},\"Qty\":3.0,\"UnitPrice\":5.5", order);

            var other = new CookieContainer();
            // A new container holding only the ido cookie sees the same 3 items.
            other.Add(new Uri(Site.Url), new Cookie("ido", idOrder));
            Assert.Contains("\"NbItems\":3", Site.Get("/ajax/loginStatus.axd", other).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void AProductOnPromotionGoesInTheCartAtItsPromotionPrice()
        {
            var id = NewProduct("");
            // 25 % off this product, valid over a span that covers the test run.
            Site.Insert("Promotions", "{\"Description\":\"Quart de rabais\",\"Percentage\":25,\"IdProducts\":[" + id + "],\"InfoValidFrom\":\"2020-01-01T00:00:00\",\"InfoValidTo\":\"2099-01-01T00:00:00\"}");
            var client = Site.Client();

            var answer = client.PostAsync($"/ajax/cart/add?id={id}&qty=2", null).Result.Content.ReadAsStringAsync().Result;

            // 5.5 less 25 % is 4.125, expected as 4.12; two units give 8.24.
            Assert.Contains("\"SubTotalItem\":8.24", answer);
            Assert.Contains("$4.12", Site.Text(client.GetAsync("/fr/POS_Sommaire.aspx").Result));
        }

        [Fact]
        public void AProductThatCannotBeOrderedOnlineIsRefused()
        {
            var hidden = NewProduct(",\"NotDisplayWebSite\":true");
            var response = Site.Client().PostAsync($"/ajax/cart/add?id={hidden}", null).Result;
            // A product hidden from the site answers 400 with the stock message, and an id of 0
            // also answers 400.
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("rupture de stock", response.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.BadRequest, Site.Client().PostAsync("/ajax/cart/add?id=0", null).Result.StatusCode);
        }
    }
}
