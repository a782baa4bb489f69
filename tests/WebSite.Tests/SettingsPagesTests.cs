using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Oblelor;
using Pos.Shared;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The admin settings pages (issue 18): payment labels, internal and web-shop settings, the pages that hand their script what they edit.</summary>
    public class SettingsPagesTests
    {
        private static string Unique(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        private static HttpClient SignedIn(Permission permissions)
        {
            var name = Unique("reglages");
            Site.Insert("Employees", $"{{\"Username\":\"{name}\",\"PasswordEncrypted\":\"{Employee.ComputeMd5WithSeed(name)}\",\"Permissions\":{(long)permissions}}}");
            var client = Site.Client(new CookieContainer());
            var response = WebForm.Post(client, "/admin/Login.aspx?ReturnUrl=%2fadmin%2fDefault.aspx", new Dictionary<string, string> { ["txtPassword"] = name }, "cmdConnect");
            Assert.Equal("/admin/Default.aspx", response.Headers.Location?.ToString());
            return client;
        }

        private static string Attribute(string tag, string name)
        {
            var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        /// <summary>
        /// Posts the page as a browser does with the values it shows (text, checked boxes, selected options), the given
        /// fields changed (by ID; "" unchecks a box), so that the settings the test doesn't change keep their values.
        /// </summary>
        private static HttpResponseMessage Save(HttpClient client, string path, Dictionary<string, string> changes, string buttonId)
        {
            var html = client.GetStringAsync(path).Result;
            var values = new List<KeyValuePair<string, string>>();
            foreach (Match m in Regex.Matches(html, "<input[^>]*>"))
            {
                var name = Attribute(m.Value, "name");
                var type = Attribute(m.Value, "type");
                if (name == null || type == "submit" || (type == "checkbox" && !m.Value.Contains("checked"))) continue;
                values.Add(new KeyValuePair<string, string>(name, type == "checkbox" ? "on" : Attribute(m.Value, "value") ?? ""));
            }
            foreach (Match m in Regex.Matches(html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                var selected = Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                values.Add(new KeyValuePair<string, string>(m.Groups[1].Value, selected.Success ? HttpUtility.HtmlDecode(selected.Groups[1].Value) : ""));
            }
            string NameOf(string id) => Regex.Matches(html, "name=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).First(n => n == id || n.EndsWith("$" + id));
            foreach (var change in changes)
            {
                var name = NameOf(change.Key);
                values.RemoveAll(v => v.Key == name);
                if (change.Value != "") values.Add(new KeyValuePair<string, string>(name, change.Value));
            }
            values.Add(new KeyValuePair<string, string>(NameOf(buttonId), "ok"));
            return client.PostAsync(path, new FormUrlEncodedContent(values)).Result;
        }

        private static string Setting(string key) => Site.Scalar("select [value] from settings where [key] = @k", new System.Data.SqlClient.SqlParameter("@k", key)) as string;

        private static string InputValue(string html, string id) =>
            Attribute(Regex.Matches(html, "<input[^>]*>").Cast<Match>().Select(m => m.Value).First(t => (Attribute(t, "id") ?? "").EndsWith(id)), "value");

        private static bool IsChecked(string html, string id) =>
            Regex.Matches(html, "<input[^>]*>").Cast<Match>().Select(m => m.Value).First(t => (Attribute(t, "id") ?? "").EndsWith(id)).Contains("checked");

        [Fact]
        public void PaymentLabelsAndCashCountAreSavedAndShownAgain()
        {
            var client = SignedIn(Permission.StoreEdit);
            var visa = Unique("Visa");
            var other = Unique("Autre");
            var response = Save(client, "/admin/Settings.aspx", new Dictionary<string, string>
            {
                ["txtPaymentVisaFr"] = visa, ["txtPaymentOtherEn"] = other,
                ["chkPaymentVisa"] = "on", ["chkPaymentOther"] = "on", ["chkPaymentInterac"] = "",
            }, "cmdSave");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            var counted = JsonConvert.DeserializeObject<List<int>>(Setting("PaymentsCounting"));
            Assert.Contains((int)PaymentMethod.CreditCardVisa, counted);
            Assert.Contains((int)PaymentMethod.Hidden1, counted);
            Assert.DoesNotContain((int)PaymentMethod.Cash, counted);
            Assert.Contains(visa, Setting("_CustomTextsOblelor"));

            var page = Site.Text(client.GetAsync("/admin/Settings.aspx").Result);
            Assert.Equal(visa, InputValue(page, "txtPaymentVisaFr"));
            Assert.Equal(other, InputValue(page, "txtPaymentOtherEn"));
            Assert.True(IsChecked(page, "chkPaymentVisa"));
            Assert.True(IsChecked(page, "chkPaymentOther"));
            Assert.False(IsChecked(page, "chkPaymentInterac"));
        }

        [Fact]
        public void SettingsPagesRefuseEmployeesWithoutTheirPermission()
        {
            var client = SignedIn(Permission.OpenCashDrawer);
            foreach (var path in new[] { "/admin/Settings.aspx", "/admin/InternalSettings.aspx", "/admin/WebSettingsWeb.aspx", "/admin/ConfigurationPage.aspx", "/admin/config/Magasin.aspx", "/admin/config/ConfigurationCourrielReservation.aspx" })
            {
                Assert.StartsWith("/admin/Login.aspx?ReturnUrl=", client.GetAsync(path).Result.Headers.Location?.ToString() ?? path);
            }
        }

        [Fact]
        public void InternalAndWebShopSettingsAreSavedAndFollowed()
        {
            var client = SignedIn(Permission.Settings);
            var database = Unique("base");
            Save(client, "/admin/InternalSettings.aspx", new Dictionary<string, string>
            {
                ["txtMySqlDatabase"] = database, ["txtMySqlUsername"] = "lecteur", ["lstGroupProducts"] = "1", ["chkEnableExpirationPerStore"] = "on",
            }, "cmdSave");
            Assert.Equal(database, Setting("_MySqlDatabase"));
            Assert.Equal("1", Setting("GroupBy"));
            var internalPage = Site.Text(client.GetAsync("/admin/InternalSettings.aspx").Result);
            Assert.Equal(database, InputValue(internalPage, "txtMySqlDatabase"));
            Assert.Equal("lecteur", InputValue(internalPage, "txtMySqlUsername"));
            Assert.Contains("<option selected=\"selected\" value=\"1\">", internalPage);
            Assert.True(IsChecked(internalPage, "chkEnableExpirationPerStore"));

            var email = Unique("virement") + "@example.com";
            var before = Setting("_NbOfProductPerPage");
            try
            {
                Save(client, "/admin/WebSettingsWeb.aspx", new Dictionary<string, string>
                {
                    ["txtInteractEmail"] = email, ["txtNumberOfProductPerPage"] = "37", ["chkPaiementAmex"] = "on",
                }, "cmdSave");
                Assert.Equal(email, Setting("_PaymentInteractEmail"));
                Assert.Equal("37", Setting("_NbOfProductPerPage"));
                var webPage = Site.Text(client.GetAsync("/admin/WebSettingsWeb.aspx").Result);
                Assert.Equal(email, InputValue(webPage, "txtInteractEmail"));
                Assert.Equal("37", InputValue(webPage, "txtNumberOfProductPerPage"));
                Assert.True(IsChecked(webPage, "chkPaiementAmex"));

                // The configuration editor, which hands its script every setting, shows what the two pages wrote.
                var config = Site.Text(SignedIn(Permission.Settings).GetAsync("/admin/ConfigurationPage.aspx").Result);
                Assert.Contains($"\"_MySqlDatabase\":\"{database}\"", config);
                Assert.Contains($"\"_PaymentInteractEmail\":\"{email}\"", config);
            }
            finally
            {
                Save(client, "/admin/WebSettingsWeb.aspx", new Dictionary<string, string> { ["txtNumberOfProductPerPage"] = before ?? "24" }, "cmdSave");
            }
        }

        [Fact]
        public void ConfigurationPagesHandTheirScriptWhatTheyEdit()
        {
            var client = SignedIn(Permission.Settings | Permission.StoreEdit);
            var storeName = Unique("Magasin");
            var idStore = Site.Insert("stores", $"{{\"Name\":\"{storeName}\",\"Enable\":true}}");

            var email = Site.Text(client.GetAsync("/admin/SettingsEmail.aspx").Result);
            Assert.Contains("var _SMTP = {\"Host\":", email);
            Assert.Contains("var _EmailFrom = ", email);

            var redirect = client.GetAsync("/admin/ConfigurationPage.aspx?id=Transport").Result;
            Assert.Equal("/admin/config/#Transport", redirect.Headers.Location?.ToString());
            var config = Site.Text(client.GetAsync("/admin/ConfigurationPage.aspx").Result);
            Assert.Contains("\"Version\":\"548\"", config);
            Assert.Contains("var _groups = [", config);
            Assert.Contains("<script src=\"/admin/configuration.js?v=", config);

            var store = Site.Text(client.GetAsync("/admin/config/Magasin.aspx?id=" + idStore).Result);
            Assert.Contains($"\"Name\":\"{storeName}\"", store);
            Assert.Contains("\"IsDefault\":false", store);
            Assert.Contains("var _stores = [", store);
            Assert.Contains("Nouveau magasin", Site.Text(client.GetAsync("/admin/config/Magasin.aspx?new=1").Result));
            Assert.Contains("Impossible de trouver le magasin #999999", Site.Text(client.GetAsync("/admin/config/Magasin.aspx?id=999999").Result));

            var transport = Site.Text(client.GetAsync("/admin/config/Transport.aspx").Result);
            Assert.Contains("var _transportSchedules = [", transport);
            Assert.Contains("var _hasDropLocations = false;", transport);

            var reservation = Site.Text(client.GetAsync("/admin/config/ConfigurationCourrielReservation.aspx").Result);
            Assert.Contains("\"ReservationStateReadyInStorePickupMsg\":", reservation);
            Assert.Contains("\"ReservationStatePreparationDropLocationMsg\":", reservation);

            var probance = client.GetAsync("/admin/config/ProbanceConfigPage.aspx").Result;
            Assert.Equal(HttpStatusCode.OK, probance.StatusCode);
            Assert.Contains("var _probanceSettings = {", Site.Text(probance));
        }
    }
}
