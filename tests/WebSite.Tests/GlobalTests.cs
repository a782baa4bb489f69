/*
 * Integration tests that drive the running site through the Site helpers: SQL against its
 * database, HTTP requests, restarts, and reads of its start, mail and named logs. Each test adds
 * the rows it needs through Site.Insert or SQL, then checks either the response (status, Location,
 * cookies, body) or what the site wrote back to the database and logs. Several behaviours are read
 * only at start, so tests that change settings restart the site, and they restore the defaults and
 * restart again in a finally block. Rows are left in place between tests, so counts are compared
 * with themselves rather than with fixed totals.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>Global.asax: the start, the rules of each request, and the pages that need no sign-in.</summary>
    public class GlobalTests
    {
        /// <summary>
        /// Counts products with the given code through a parameterized query; the start test needs
        /// exactly one per base code, so a second creation would show as 2.
        /// </summary>
        private static int CountCode(string code) => Site.Count("select count(*) from products where code = @c", new SqlParameter("@c", code));

        [Fact]
        public void StartCreatesBaseDataOnce()
        {
            // The first start on a new database sets Version 548; the default group and the gift-card
            // specification come at the next start, after which nothing is created again.
            Site.Restart();
            // Tables the start fills with base rows; their counts after the first start are the
            // reference for the second.
            var tables = new[] { "stores", "stickers", "groups", "QuickSelectPages", "Specifications", "Promotions", "category", "taxes" };
            int[] counts = null;
            // Pass 0 checks the fresh start and then restarts; pass 1 checks that the restart left
            // every count unchanged.
            for (var start = 0; start < 2; start++)
            {
                // Any ERROR entry in the latest start's log fails the test before the data is
                // checked.
                Assert.DoesNotContain("ERROR", Site.LastStartLog());
                foreach (var code in new[] { "CertificatCadeau", "DepotSecurite", "Note", "DiversTaxable", "DiversSansTaxes", "DiversTPSSeulement" })
                {
                    // Exactly one row per code: zero means the start did not create it, two means
                    // it created it again.
                    Assert.Equal(1, CountCode(code));
                }
                Assert.Equal("548", Site.Scalar("select [value] from settings where [key] = 'Version'"));
                // Each setting that points to a default row must name its table's lowest id, the
                // first row the start created; the ids are compared as strings because settings
                // hold text.
                Assert.Equal(Site.Scalar("select min(id) from stores").ToString(), Site.Scalar("select [value] from settings where [key] = 'DefaultStore'"));
                Assert.Equal(Site.Scalar("select min(id) from stickers").ToString(), Site.Scalar("select [value] from settings where [key] = 'IdStickerDefault'"));
                Assert.Equal(Site.Scalar("select min(id) from Specifications").ToString(), Site.Scalar("select [value] from settings where [key] = 'IdSpecificationGiftCard'"));
                // other tests add their own rows: the start adds none the second time
                var now = tables.Select(t => Site.Count($"select count(*) from {t}")).ToArray();
                // Each table must hold at least one row, whatever other tests added.
                Assert.All(now, n => Assert.True(n >= 1));
                if (start == 0)
                {
                    counts = now;
                    Site.Restart();
                }
                else
                {
                    // Arrays are compared element by element, so any table that grew during the
                    // second start fails, e.g. {1, 3, …} then {1, 4, …}.
                    Assert.Equal(counts, now);
                }
            }
        }

        [Fact]
        public void CommunicationServerAcceptsPointOfSaleClients()
        {
            // A raw TCP connection to port 8181 on this machine, so the upgrade request is sent
            // byte for byte instead of through HttpClient.
            using (var client = new TcpClient("127.0.0.1", 8181))
            {
                var stream = client.GetStream();
                // A minimal WebSocket upgrade request with a fixed key and version 13; the blank
                // line that ends the headers must be sent before the server answers.
                var request = "GET /pos HTTP/1.1\r\nHost: 127.0.0.1:8181\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
                              "Sec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n";
                // ASCII gives one byte per character, so request.Length is also the byte count.
                stream.Write(Encoding.ASCII.GetBytes(request), 0, request.Length);
                var buffer = new byte[1024];
                // Only one Read is made: the status line comes first, so the first chunk is enough
                // to check it.
                var answer = Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                // 101 (Switching Protocols) is the status that accepts the upgrade.
                Assert.StartsWith("HTTP/1.1 101", answer);
            }
        }

        [Fact]
        public void SchedulerRunsTheDueWorkItems()
        {
            // The base product the start created, used as the cart's only line.
            var idProduct = (int)Site.Scalar("select id from products where code = 'Note'");
            var idCustomer = Site.Insert("customer", "{\"Email\":\"panier@example.com\"}");
            Site.Scalar("update customer set Email = 'panier@example.com' where id = @id", new SqlParameter("@id", idCustomer));
            var idCart = Site.Insert("InternetOrder", "{\"IdCustomer\":" + idCustomer + ",\"Lines\":[{\"IdProduct\":" + idProduct + ",\"Qty\":1}]}");
            // Each work item starts with Done = 0; the scheduler sets it once the item has run.
            var due = "insert into ScheduleItems (Date, Action, Data, Done) values (@d, @a, @data, 0)";
            // The cart-abandon item carries the cart id as its data; the SendMessage item carries
            // a JSON message.
            Site.Scalar(due, new SqlParameter("@d", System.DateTime.Now), new SqlParameter("@a", "SendEmailCartAbandon"), new SqlParameter("@data", idCart.ToString()));
            Site.Scalar(due, new SqlParameter("@d", System.DateTime.Now), new SqlParameter("@a", "SendMessage"),
                new SqlParameter("@data", "{\"To\":\"plus-tard@example.com\",\"Subject\":\"Rappel\",\"Body\":\"Bonjour\"}"));
            // Due tomorrow, so it must stay pending: it is the one item expected to remain with
            // Done = 0.
            Site.Scalar(due, new SqlParameter("@d", System.DateTime.Now.AddDays(1)), new SqlParameter("@a", "SendMessage"), new SqlParameter("@data", "{}"));

            // Polls once a second for up to 45 seconds until only the future item is pending; if
            // the scheduler is slower, the assertion below fails.
            for (var i = 0; i < 45 && Site.Count("select count(*) from ScheduleItems where Done = 0") > 1; i++)
            {
                System.Threading.Thread.Sleep(1000);
            }
            Assert.Equal(1, Site.Count("select count(*) from ScheduleItems where Done = 0"));
            // One more second so the mails of the items just marked done can reach the mail log.
            System.Threading.Thread.Sleep(1000);
            // The cart-abandon mail goes to the customer's address with its subject text, and the
            // SendMessage mail goes to its To address.
            Assert.Contains("panier@example.com", Site.MailLog());
            Assert.Contains("Votre panier vous attend", Site.MailLog());
            Assert.Contains("plus-tard@example.com", Site.MailLog());
        }

        [Fact]
        public void CrawlersListedAreBlocked()
        {
            var client = Site.Client();
            // A user agent the block list is expected to match; the test-blocked token makes this
            // request's log line findable.
            client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "Mozilla/5.0 UCBrowser/11.0 test-blocked");
            // The error page needs no sign-in, so a 403 here comes from the user-agent rule and
            // not from authentication.
            var response = client.GetAsync("/ErrorPages/Oups.aspx").Result;
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            // The block is also written, with the full user agent, to the log named blocked.
            Assert.Contains("test-blocked", Site.Log("blocked"));
        }

        [Fact]
        public void InstallerRedirectsToDownload()
        {
            // The Location header is read from this response, so Site.Get must return the redirect
            // and not follow it.
            var response = Site.Get("/installer");
            Assert.Equal("https://downloads.example/InstallerOblelor" + "oblelor" + ".exe", response.Headers.Location.ToString());
        }

        [Fact]
        public void FirstRequestFillsWebSiteAndHomeGoesToFrench()
        {
            var client = Site.Client();
            // The browser asks for English, yet the root still redirects to the French home.
            client.DefaultRequestHeaders.AcceptLanguage.ParseAdd("en-CA");
            var response = client.GetAsync("/").Result;
            // A 301 permanent redirect with a relative Location.
            Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
            Assert.Equal("/fr/", response.Headers.Location.ToString());
            // The first request also stores the address the site was reached at in the WebSite
            // setting.
            Assert.Equal(Site.Url, Site.Scalar("select [value] from settings where [key] = 'WebSite'"));
        }

        [Fact]
        public void EnglishPathSetsTheLanguageCookieAndMissingPageIs404()
        {
            // An /en/ path sets the lang=en cookie and redirects to the same page under /fr/,
            // keeping the rest of the path.
            var english = Site.Get("/en/nothing-here.aspx");
            Assert.Contains(english.Headers.GetValues("Set-Cookie"), c => c.StartsWith("lang=en"));
            // This Location is absolute, built on Site.Url, unlike the relative /fr/ of the home
            // redirect.
            Assert.Equal(Site.Url + "/fr/nothing-here.aspx", english.Headers.Location.ToString());

            var french = Site.Get("/fr/nothing-here.aspx");
            // The French path gives a real 404 with the French not-found page, and the path is
            // written to the 404 log.
            Assert.Equal(HttpStatusCode.NotFound, french.StatusCode);
            Assert.Contains("Page introuvable", french.Content.ReadAsStringAsync().Result);
            Assert.Contains("/fr/nothing-here.aspx", Site.Log("404"));
        }

        [Fact]
        public void SessionTakesBackTheWaitingCartAndTheReferrer()
        {
            var idProduct = (int)Site.Scalar("select id from products where code = 'DiversTaxable'");
            var idCustomer = Site.Insert("customer", "{\"Email\":\"cart@example.com\"}");
            var idCart = Site.Insert("InternetOrder", "{\"IdCustomer\":" + idCustomer + ",\"Lines\":[{\"IdProduct\":" + idProduct + ",\"Qty\":2}]}");
            // The columns are set directly, so the cart is in status 0 and tied to the customer
            // whatever the JSON insert stored there.
            Site.Scalar("update InternetOrder set Status = 0, IdCustomer = @c where id = @id", new SqlParameter("@c", idCustomer), new SqlParameter("@id", idCart));
            // A random suffix keeps the referrer code unique, since rows from earlier runs stay.
            var code = "partenaire" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var idReferrer = Site.Insert("referrers", "{\"Code\":\"" + code + "\",\"Name\":\"Partenaire\"}");

            var cookies = new CookieContainer();
            // The ido cookie carries the cart id, as a returning browser would.
            cookies.Add(new System.Uri(Site.Url), new Cookie("ido", idCart.ToString()));
            // One request with ?ref= both takes back the cart into the session and records the
            // referrer.
            var info = Site.Get("/ajax/loginStatus.axd?ref=" + code, cookies).Content.ReadAsStringAsync().Result;

            // NbItems counts quantities: the one line with Qty 2 gives 2, where a count of lines
            // would give 1.
            Assert.Contains("\"NbItems\":2", info);
            // The visit is recorded once, as a ReferrerActions row of Type 0 for this referrer.
            Assert.Equal(1, Site.Count("select count(*) from ReferrerActions where Type = 0 and IdReferrer = @r", new SqlParameter("@r", idReferrer)));
            // The cart's data column holds UTF-8 JSON bytes, and the referrer's id has been
            // written into it.
            Assert.Contains("\"IdReferrer\":" + idReferrer, Encoding.UTF8.GetString((byte[])Site.Scalar("select data from InternetOrder where id = @id", new SqlParameter("@id", idCart))));

            // A new session with only the idc customer cookie: the waiting cart is found through
            // the customer, and the session counts as signed in.
            var byCustomer = new CookieContainer();
            byCustomer.Add(new System.Uri(Site.Url), new Cookie("idc", idCustomer.ToString()));
            Assert.Contains("\"IsLogged\":true,\"NbItems\":2", Site.Get("/ajax/loginStatus.axd", byCustomer).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void SettingsDriveTheHomeAndRedirections()
        {
            // TmpPage and the redirect rows are read at start, so the site is restarted after they
            // are written.
            Site.SetSetting("TmpPage", "true");
            // Any path starting with this prefix is redirected to the fixed target.
            Site.Insert("CustomRedirects", "{\"Prefix\":\"/ancienne-boutique\",\"Redirect\":\"/fr/\"}");
            try
            {
                Site.Restart();
                var home = Site.Get("/");
                Assert.Equal(HttpStatusCode.OK, home.StatusCode);
                // With TmpPage on, the home answers 200 with the contact page instead of
                // redirecting to /fr/.
                Assert.Contains("<h1>Contact</h1>", home.Content.ReadAsStringAsync().Result);

                var old = Site.Get("/ancienne-boutique/produit-12");
                Assert.Equal(HttpStatusCode.MovedPermanently, old.StatusCode);
                // The rest of the path (/produit-12) is dropped; the target is used as written.
                Assert.Equal("/fr/", old.Headers.Location.ToString());

                Site.SetSetting("TmpPage", "false");
                // With TmpPage off and UrlExternal set, the home redirects to that address.
                Site.SetSetting("UrlExternal", "https://boutique.example/");
                Site.Restart();
                Assert.Equal("https://boutique.example/", Site.Get("/").Headers.Location.ToString());
            }
            finally
            {
                // Restores the defaults and restarts even when an assertion failed, so later tests
                // see the usual home.
                Site.SetSetting("TmpPage", "false");
                Site.SetSetting("UrlExternal", null);
                Site.Restart();
            }
        }

        [Fact]
        public void PagesWithoutSignIn()
        {
            // Each of these answers without sign-in: the error page, the page shown when no web
            // site is set, and the logo handler.
            Assert.Contains("Oups", Site.Get("/ErrorPages/Oups.aspx").Content.ReadAsStringAsync().Result);
            Assert.Contains("form1", Site.Get("/NoWebSite.aspx").Content.ReadAsStringAsync().Result);
            // An id that is not a GUID still gets an image back; the failure is only written to
            // the errors log.
            var logo = Site.Get("/Logo.ashx?id=not-a-guid");
            Assert.Equal("image/jpeg", logo.Content.Headers.ContentType.MediaType);
            Assert.Contains("Cannot log campaign hit to ID: not-a-guid", Site.Log("errors"));
        }
    }
}
