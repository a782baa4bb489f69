/*
 * Runs the admin settings pages and the maintenance page through real HTTP requests and checks
 * what they store and show again. The settings tests use the shared site through Site, while
 * CopiedSite builds a second, throwaway site with its own database, nginx, mono server and
 * communication port. xUnit creates one CopiedSite for the whole class, so the maintenance,
 * cleanup and patch tests share its database and files in no set order. Save replays a page's
 * current form values with only the wanted fields changed. The copy's Insert and Get store and
 * read rows whose JSON data carries the row's own id.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblelor;
using Pos.Shared;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>
    /// The admin settings pages (issue 18): payment labels, internal and web-shop settings, the pages that hand their script
    /// what they edit; the maintenance buttons (AdminGeneral), which act on the whole database, run on a copy of the site
    /// served on its own database (CopiedSite).
    /// </summary>
    public class SettingsPagesTests : IClassFixture<SettingsPagesTests.CopiedSite>
    {
        /// <summary>
        /// src/ copied to a temporary folder and served by a second fastcgi-mono-server4 behind its own nginx, on a new
        /// database (the schema applied through the SQL Server stand-in) with its own communication server port.
        /// </summary>
        public class CopiedSite : IDisposable
        {
            /// <summary>
            /// The value is "settings_" followed by eight hexadecimal digits of a new GUID. The
            /// same string names both the new database and the temporary folder, so copies from
            /// different runs share neither.
            /// </summary>
            public readonly string Database = "settings_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            public readonly string Folder;
            public readonly string Url;
            /// <summary>
            /// Field initializers run before the constructor body, so this port is already chosen
            /// when the constructor writes it to the copy's settings as CommunicationServerPort.
            /// The maintenance test opens its web socket on this same port.
            /// </summary>
            public readonly int CommunicationPort = FreePort();
            /// <summary>
            /// The shell started for the server execs into fastcgi-mono-server4, so this handle is
            /// the server process itself and Dispose can kill it directly.
            /// </summary>
            private readonly Process _mono;
            /// <summary>
            /// Path of the rewritten nginx configuration. Dispose passes the same path with -s quit
            /// to stop the nginx that the constructor started.
            /// </summary>
            private readonly string _nginxConf;

            /// <summary>
            /// Binding to port 0 makes the operating system pick an unused loopback port. The
            /// listener stops right away, which frees the port for the process that is later told
            /// to use it.
            /// </summary>
            private static int FreePort()
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return port;
            }

            /// <summary>
            /// Runs a command to completion and fails with its command line and both outputs when
            /// the exit code is not 0.
            /// </summary>
            private static void Run(string file, string arguments)
            {
                using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
                {
                    // Standard output is read asynchronously while this thread reads standard
                    // error to its end. Reading both synchronously, one after the other, could
                    // block once the child fills the pipe that nobody is reading.
                    var output = process.StandardOutput.ReadToEndAsync();
                    var error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    Assert.True(process.ExitCode == 0, file + " " + arguments + ": " + output.Result + error);
                }
            }

            /// <summary>
            /// Copies the files at this level, then recurses into each subfolder under the same
            /// name. File.Copy does not overwrite, and the target folder is new because its name
            /// comes from a fresh GUID.
            /// </summary>
            private static void Copy(string from, string to)
            {
                Directory.CreateDirectory(to);
                foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
                foreach (var dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
            }

            /// <summary>
            /// PostgreSQL port used by the schema command and by psql in Dispose. It is 5433 unless
            /// PG_PORT is set.
            /// </summary>
            private static string PgPort => Environment.GetEnvironmentVariable("PG_PORT") ?? "5433";

            public CopiedSite()
            {
                // The copy lives in the temporary folder under the database's name. Copying all of
                // src lets the patch test rewrite served files without touching the checkout under
                // Site.Root.
                Folder = Path.Combine(Path.GetTempPath(), Database);
                Copy(Path.Combine(Site.Root, "src"), Path.Combine(Folder, "src"));
                Directory.CreateDirectory(Path.Combine(Folder, "logs"));
                Directory.CreateDirectory(Path.Combine(Folder, "nginx"));
                // Creates the new database and applies src/App_Data/Schema.sql to it with the
                // SqlServerStandIn tool's apply command, which points at the PostgreSQL server on
                // PgPort. The copied site and Db then reach this database by its name.
                Run("dotnet", $"{Site.Root}/stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll apply --pg \"Host=127.0.0.1;Port={PgPort};Username=postgres\" --database {Database} {Site.Root}/src/App_Data/Schema.sql");
                Scalar("insert into settings ([key], [value]) values ('_Smtp', @smtp), ('CommunicationServerPort', @port)",
                    new SqlParameter("@smtp", Site.Scalar("select [value] from settings where [key] = '_Smtp'") ?? "{\"Host\":\"127.0.0.1\",\"Port\":2525}"), new SqlParameter("@port", CommunicationPort.ToString()));
                var webConfig = Path.Combine(Folder, "src", "Web.config");
                // Only the catalog in the copied Web.config changes, so the copy connects to its
                // own database. The replaced text must match the checkout's connection string
                // exactly, or the copy would keep the main database.
                File.WriteAllText(webConfig, File.ReadAllText(webConfig).Replace("Initial Catalog=oblelor;", $"Initial Catalog={Database};"));

                // Two more free ports. The copy is reached on http, and the mono server listens on
                // fcgi, whose number is also written into the nginx configuration.
                int http = FreePort(), fcgi = FreePort();
                Url = "http://127.0.0.1:" + http;
                _nginxConf = Path.Combine(Folder, "nginx", "nginx.conf");
                // The checkout's nginx.conf is a template: its run path and root placeholders
                // become the copy's folder and its port placeholders become the two ports. The
                // result is written under the copy's nginx folder.
                File.WriteAllText(_nginxConf, File.ReadAllText(Path.Combine(Site.Root, "nginx.conf"))
                    .Replace("@RUN@", Folder).Replace("@ROOT@", Folder).Replace("@HTTP_PORT@", http.ToString()).Replace("@FCGI_PORT@", fcgi.ToString()));
                // exec makes the shell replace itself with the server, whose output goes to
                // logs/mono.log. The application maps / to the copied src folder.
                var mono = new ProcessStartInfo("/bin/sh", $"-c \"exec fastcgi-mono-server4 /applications=/:{Folder}/src/ /socket=tcp:127.0.0.1:{fcgi} >{Folder}/logs/mono.log 2>&1\"") { UseShellExecute = false };
                // MONO_IOMAP=all makes Mono resolve file paths without regard to case.
                mono.EnvironmentVariables["MONO_IOMAP"] = "all";
                _mono = Process.Start(mono);
                // Starts nginx with the copy's folder as its prefix and its own configuration.
                // WaitForExit only waits for this launch command; Dispose stops the server later.
                Process.Start(new ProcessStartInfo("/bin/sh", $"-c \"nginx -p {Folder}/nginx -c {_nginxConf} >{Folder}/logs/nginx.log 2>&1\"") { UseShellExecute = false }).WaitForExit();
                // Polls the login page once a second for up to five minutes, while the first
                // requests fail as the servers start.
                var until = DateTime.Now.AddMinutes(5);
                while (true)
                {
                    try
                    {
                        // A 200 on the login page means nginx and the mono application both
                        // answer. An AggregateException from .Result wraps a refused or dropped
                        // connection and only means the site is not ready yet.
                        if (Client().GetAsync("/admin/Login.aspx").Result.StatusCode == HttpStatusCode.OK) break;
                    }
                    catch (AggregateException) { }
                    // After five minutes without a 200 the fixture fails, and with it every test
                    // in the class.
                    Assert.True(DateTime.Now < until, "the copied site did not start");
                    Thread.Sleep(1000);
                }
            }

            public string Db => $"Data Source=127.0.0.1,14330;Initial Catalog={Database};User ID=sa;Password=x;Encrypt=false";

            /// <summary>
            /// Opens a new connection per call and returns the first column of the first row. A
            /// database NULL comes back as null, and so does a query with no row, which Get relies
            /// on to report a deleted row.
            /// </summary>
            public object Scalar(string sql, params SqlParameter[] parameters)
            {
                using (var conn = new SqlConnection(Db))
                {
                    conn.Open();
                    var cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.AddRange(parameters);
                    var value = cmd.ExecuteScalar();
                    return value == DBNull.Value ? null : value;
                }
            }

            /// <summary>Inserts the object as the site stores it (its data in JSON, holding its id), with the other columns given; returns its id.</summary>
            public int Insert(string table, object obj, Dictionary<string, object> columns = null)
            {
                // With no extra columns given, only the data column is inserted.
                columns = columns ?? new Dictionary<string, object>();
                // For columns {Status = 1} the names become "[Status], data" and the values "@c0,
                // @d". The bracketed names and the table name are pasted into the SQL, while the
                // values go in as parameters, with null sent as DBNull.
                var names = columns.Keys.Select(k => "[" + k + "]").Concat(new[] { "data" });
                var values = columns.Keys.Select((k, i) => "@c" + i).Concat(new[] { "@d" });
                var parameters = columns.Values.Select((v, i) => new SqlParameter("@c" + i, v ?? DBNull.Value)).Concat(new[] { new SqlParameter("@d", new byte[0]) }).ToArray();
                // The row is created with an empty data blob first, because the JSON has to carry
                // an id that only exists after the insert. SCOPE_IDENTITY returns a decimal, hence
                // Convert.ToInt32.
                var id = Convert.ToInt32(Scalar($"insert into {table} ({string.Join(", ", names)}) values ({string.Join(", ", values)}); select SCOPE_IDENTITY()", parameters));
                var json = JObject.FromObject(obj);
                // Any Id already in obj is overwritten by the row's id.
                json["Id"] = id;
                // Stores the JSON as UTF-8 bytes, which is the form Get reads back.
                Scalar($"update {table} set data = @d where id = @id", new SqlParameter("@d", Encoding.UTF8.GetBytes(json.ToString())), new SqlParameter("@id", id));
                return id;
            }

            /// <summary>The stored object (its data); null when the row is gone.</summary>
            public JObject Get(string table, int id) =>
                Scalar($"select data from {table} where id = @id", new SqlParameter("@id", id)) is byte[] data ? JObject.Parse(Encoding.UTF8.GetString(data)) : null;

            /// <summary>
            /// Redirects are not followed, so tests can read Location headers for login redirects
            /// and the configuration page's fragment redirect. The cookie container keeps the
            /// session between requests. The ten-minute timeout covers requests that run a whole
            /// maintenance action or patch step.
            /// </summary>
            public HttpClient Client(CookieContainer cookies = null) =>
                new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = cookies ?? new CookieContainer() }) { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromMinutes(10) };

            public HttpClient SignedIn(Permission permissions)
            {
                // A unique name per call, so each sign-in gets its own employee row even though
                // the fixture's database lives across tests.
                var name = Unique("entretien");
                // The employee is written straight into the copy's Employees table with the given
                // permissions. Its stored password is its own name passed through
                // Employee.ComputeMd5WithSeed, so posting the name as the password signs it in.
                Insert("Employees", new { Username = name, PasswordEncrypted = Employee.ComputeMd5WithSeed(name), Permissions = (long)permissions });
                var client = Client(new CookieContainer());
                // A successful login answers with a redirect to the ReturnUrl, Default.aspx, which
                // the next line checks. It also leaves the session cookie in this client's
                // container.
                var response = WebForm.Post(client, "/admin/Login.aspx?ReturnUrl=%2fadmin%2fDefault.aspx", new Dictionary<string, string> { ["txtPassword"] = name }, "cmdConnect");
                Assert.Equal("/admin/Default.aspx", response.Headers.Location?.ToString());
                return client;
            }

            public void Dispose()
            {
                // nginx and mono are stopped before the database is dropped and the folder
                // deleted, because mono writes its log inside the folder and may hold open
                // connections. "with (force)" ends any connections still left.
                Process.Start(new ProcessStartInfo("nginx", $"-p {Folder}/nginx -c {_nginxConf} -s quit") { UseShellExecute = false }).WaitForExit();
                // Kill is only called while the server runs, and WaitForExit then makes sure it is
                // gone before its folder is removed.
                if (!_mono.HasExited) _mono.Kill();
                _mono.WaitForExit();
                Process.Start(new ProcessStartInfo("psql", $"-h 127.0.0.1 -p {PgPort} -U postgres -q -c \"drop database if exists {Database} with (force)\"") { UseShellExecute = false }).WaitForExit();
                Directory.Delete(Folder, true);
            }
        }

        /// <summary>
        /// The single CopiedSite that xUnit creates for this class and hands to every test. Its
        /// rows and files carry over from test to test, which is why each test names its rows with
        /// Unique.
        /// </summary>
        private readonly CopiedSite _copy;

        public SettingsPagesTests(CopiedSite copy)
        {
            _copy = copy;
        }

        /// <summary>
        /// Returns prefix, a dash and eight hexadecimal digits, so rows and settings written by
        /// different tests or runs do not collide.
        /// </summary>
        private static string Unique(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        private static string Attribute(string tag, string name)
        {
            // Requiring whitespace before the name keeps "id" from matching inside "data-id". Only
            // double-quoted values are found, and the value is HTML-decoded; the result is null
            // when the attribute is absent.
            var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        /// <summary>
        /// Posts the page as a browser does with the values it shows (text, checked boxes, selected options), the given
        /// fields changed (by ID; "" unchecks a box), so that the settings the test doesn't change keep their values.
        /// </summary>
        private static HttpResponseMessage Save(HttpClient client, string path, Dictionary<string, string> changes, string buttonId)
        {
            // Fetches the page first so the post carries every value it currently shows, including
            // hidden inputs such as the ASP.NET view state.
            var html = client.GetStringAsync(path).Result;
            var values = new List<KeyValuePair<string, string>>();
            // Every named input is taken except submit buttons and unchecked boxes. A checked box
            // posts "on", as a browser does, and any other input posts its value or "" when it has
            // none.
            foreach (Match m in Regex.Matches(html, "<input[^>]*>"))
            {
                var name = Attribute(m.Value, "name");
                var type = Attribute(m.Value, "type");
                if (name == null || type == "submit" || (type == "checkbox" && !m.Value.Contains("checked"))) continue;
                values.Add(new KeyValuePair<string, string>(name, type == "checkbox" ? "on" : Attribute(m.Value, "value") ?? ""));
            }
            // Each select posts the value of its selected option, or "" when no option is marked
            // selected.
            foreach (Match m in Regex.Matches(html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                // The pattern expects selected="selected" to come before value in the option tag,
                // as it does in the pages tested here.
                var selected = Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                values.Add(new KeyValuePair<string, string>(m.Groups[1].Value, selected.Success ? HttpUtility.HtmlDecode(selected.Groups[1].Value) : ""));
            }
            // ASP.NET gives nested controls names joined with "$", so an ID matches a name that is
            // exactly the ID or that ends with "$" plus the ID. First throws when the page has no
            // such field, which fails the test.
            string NameOf(string id) => Regex.Matches(html, "name=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).First(n => n == id || n.EndsWith("$" + id));
            foreach (var change in changes)
            {
                var name = NameOf(change.Key);
                // Drops the field's current value before the change is applied.
                values.RemoveAll(v => v.Key == name);
                // An empty change leaves the field out of the post. For a box this posts it
                // unchecked: ["chkPaymentInterac"] = "" removes its "on".
                if (change.Value != "") values.Add(new KeyValuePair<string, string>(name, change.Value));
            }
            // Posting the button's name, with any value, tells the page which button was clicked,
            // so its save handler runs.
            values.Add(new KeyValuePair<string, string>(NameOf(buttonId), "ok"));
            // The form is posted URL-encoded, with names and values in the order collected above.
            return client.PostAsync(path, new FormUrlEncodedContent(values)).Result;
        }

        /// <summary>
        /// Reads a setting from the main site's database, not the copy. It returns null when the
        /// key is absent or the value is not a string.
        /// </summary>
        private static string Setting(string key) => Site.Scalar("select [value] from settings where [key] = @k", new System.Data.SqlClient.SqlParameter("@k", key)) as string;

        /// <summary>
        /// Returns the value of the first input whose id ends with the given ID, because ASP.NET
        /// prefixes the ids of nested controls. It throws when no such input exists.
        /// </summary>
        private static string InputValue(string html, string id) =>
            Attribute(Regex.Matches(html, "<input[^>]*>").Cast<Match>().Select(m => m.Value).First(t => (Attribute(t, "id") ?? "").EndsWith(id)), "value");

        /// <summary>
        /// The box counts as checked when "checked" appears anywhere in its tag.
        /// </summary>
        private static bool IsChecked(string html, string id) =>
            Regex.Matches(html, "<input[^>]*>").Cast<Match>().Select(m => m.Value).First(t => (Attribute(t, "id") ?? "").EndsWith(id)).Contains("checked");

        [Fact]
        public void PaymentLabelsAndCashCountAreSavedAndShownAgain()
        {
            // the labels and counting are put back at the end: the payment page's tests read the default labels
            var saved = new[] { "_CustomTextsOblelor", "PaymentsCounting" }.ToDictionary(k => k, Setting);
            try
            {
                PaymentLabelsAndCashCount();
            }
            finally
            {
                // Restores each setting by deleting it and setting it again only if it existed. A
                // key absent before the test is therefore left absent instead of keeping the
                // test's value.
                foreach (var setting in saved)
                {
                    Site.Scalar("delete from settings where [key] = @k", new System.Data.SqlClient.SqlParameter("@k", setting.Key));
                    if (setting.Value != null)
                    {
                        Site.SetSetting(setting.Key, setting.Value);
                    }
                }
            }
        }

        private static void PaymentLabelsAndCashCount()
        {
            // StoreEdit is the permission used here to open Settings.aspx.
            var client = Site.SignedIn(Permission.StoreEdit);
            var visa = Unique("Visa");
            var other = Unique("Autre");
            // Changes two labels, checks Visa and Other, and unchecks Interac. Every other field
            // is posted as the page showed it, so the remaining payment settings are kept.
            var response = Save(client, "/admin/Settings.aspx", new Dictionary<string, string>
            {
                ["txtPaymentVisaFr"] = visa, ["txtPaymentOtherEn"] = other,
                ["chkPaymentVisa"] = "on", ["chkPaymentOther"] = "on", ["chkPaymentInterac"] = "",
            }, "cmdSave");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            // PaymentsCounting is stored as a JSON array of PaymentMethod numbers.
            var counted = JsonConvert.DeserializeObject<List<int>>(Setting("PaymentsCounting"));
            Assert.Contains((int)PaymentMethod.CreditCardVisa, counted);
            // The "Other" box is stored as PaymentMethod.Hidden1.
            Assert.Contains((int)PaymentMethod.Hidden1, counted);
            Assert.DoesNotContain((int)PaymentMethod.Cash, counted);
            // The labels are stored inside the _CustomTextsOblelor setting, so the unique Visa
            // label must appear in its text.
            Assert.Contains(visa, Setting("_CustomTextsOblelor"));

            // Reloading the page must show the same labels and boxes, read back from the stored
            // settings.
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
            // An employee who can only open the cash drawer has none of the settings permissions.
            var client = Site.SignedIn(Permission.OpenCashDrawer);
            foreach (var path in new[] { "/admin/Settings.aspx", "/admin/InternalSettings.aspx", "/admin/WebSettingsWeb.aspx", "/admin/ConfigurationPage.aspx", "/admin/config/Magasin.aspx", "/admin/config/ConfigurationCourrielReservation.aspx" })
            {
                // Each page must redirect to the login page. When no redirect comes, "?? path"
                // puts the page's path into the failure message.
                Assert.StartsWith("/admin/Login.aspx?ReturnUrl=", client.GetAsync(path).Result.Headers.Location?.ToString() ?? path);
            }
        }

        [Fact]
        public void InternalAndWebShopSettingsAreSavedAndFollowed()
        {
            // The Settings permission opens the internal and web-shop pages.
            var client = Site.SignedIn(Permission.Settings);
            var database = Unique("base");
            // The list lstGroupProducts is stored under the key GroupBy; the other three fields
            // keep names close to their settings.
            Save(client, "/admin/InternalSettings.aspx", new Dictionary<string, string>
            {
                ["txtMySqlDatabase"] = database, ["txtMySqlUsername"] = "lecteur", ["lstGroupProducts"] = "1", ["chkEnableExpirationPerStore"] = "on",
            }, "cmdSave");
            Assert.Equal(database, Setting("_MySqlDatabase"));
            Assert.Equal("1", Setting("GroupBy"));
            var internalPage = Site.Text(client.GetAsync("/admin/InternalSettings.aspx").Result);
            Assert.Equal(database, InputValue(internalPage, "txtMySqlDatabase"));
            Assert.Equal("lecteur", InputValue(internalPage, "txtMySqlUsername"));
            // The group choice comes back as the selected option with value 1.
            Assert.Contains("<option selected=\"selected\" value=\"1\">", internalPage);
            Assert.True(IsChecked(internalPage, "chkEnableExpirationPerStore"));

            var email = Unique("virement") + "@example.com";
            // The products-per-page value is kept aside so the finally block can put it back.
            var before = Setting("_NbOfProductPerPage");
            try
            {
                Save(client, "/admin/WebSettingsWeb.aspx", new Dictionary<string, string>
                {
                    ["txtInteractEmail"] = email, ["txtNumberOfProductPerPage"] = "37", ["chkPaiementAmex"] = "on",
                }, "cmdSave");
                // The Interac e-mail field writes _PaymentInteractEmail and the page size writes
                // _NbOfProductPerPage.
                Assert.Equal(email, Setting("_PaymentInteractEmail"));
                Assert.Equal("37", Setting("_NbOfProductPerPage"));
                var webPage = Site.Text(client.GetAsync("/admin/WebSettingsWeb.aspx").Result);
                Assert.Equal(email, InputValue(webPage, "txtInteractEmail"));
                Assert.Equal("37", InputValue(webPage, "txtNumberOfProductPerPage"));
                Assert.True(IsChecked(webPage, "chkPaiementAmex"));

                // The configuration editor, which hands its script every setting, shows what the two pages wrote.
                var config = Site.Text(Site.SignedIn(Permission.Settings).GetAsync("/admin/ConfigurationPage.aspx").Result);
                Assert.Contains($"\"_MySqlDatabase\":\"{database}\"", config);
                Assert.Contains($"\"_PaymentInteractEmail\":\"{email}\"", config);
            }
            finally
            {
                // Puts the page size back to its earlier value, or to 24 when it had none.
                Save(client, "/admin/WebSettingsWeb.aspx", new Dictionary<string, string> { ["txtNumberOfProductPerPage"] = before ?? "24" }, "cmdSave");
            }
        }

        [Fact]
        public void ConfigurationPagesHandTheirScriptWhatTheyEdit()
        {
            // Both permissions, because the store page is opened along with the configuration
            // pages.
            var client = Site.SignedIn(Permission.Settings | Permission.StoreEdit);
            var storeName = Unique("Magasin");
            // Site.Insert takes the store's JSON as text here; the returned id addresses the store
            // page below.
            var idStore = Site.Insert("stores", $"{{\"Name\":\"{storeName}\",\"Enable\":true}}");

            // The e-mail settings page hands its script the SMTP settings and the sender as script
            // variables.
            var email = Site.Text(client.GetAsync("/admin/SettingsEmail.aspx").Result);
            Assert.Contains("var _SMTP = {\"Host\":", email);
            Assert.Contains("var _EmailFrom = ", email);

            // An id on the configuration page redirects to the configuration folder with that id
            // as its fragment.
            var redirect = client.GetAsync("/admin/ConfigurationPage.aspx?id=Transport").Result;
            Assert.Equal("/admin/config/#Transport", redirect.Headers.Location?.ToString());
            var config = Site.Text(client.GetAsync("/admin/ConfigurationPage.aspx").Result);
            // The settings handed to the script include Version 548, the last version the patch
            // tests reach.
            Assert.Contains("\"Version\":\"548\"", config);
            Assert.Contains("var _groups = [", config);
            Assert.Contains("<script src=\"/admin/configuration.js?v=", config);

            // The store page hands its script the store's data and the list of stores. The new
            // store is not the default one.
            var store = Site.Text(client.GetAsync("/admin/config/Magasin.aspx?id=" + idStore).Result);
            Assert.Contains($"\"Name\":\"{storeName}\"", store);
            Assert.Contains("\"IsDefault\":false", store);
            Assert.Contains("var _stores = [", store);
            // new=1 opens an empty store form, and an unknown id shows an error naming that id.
            Assert.Contains("Nouveau magasin", Site.Text(client.GetAsync("/admin/config/Magasin.aspx?new=1").Result));
            Assert.Contains("Impossible de trouver le magasin #999999", Site.Text(client.GetAsync("/admin/config/Magasin.aspx?id=999999").Result));
            Site.Scalar("delete from stores where id = @id", new System.Data.SqlClient.SqlParameter("@id", idStore)); // the sign-in tests count the active stores

            // The transport page hands its script the transport schedules and whether drop
            // locations exist, which is false here.
            var transport = Site.Text(client.GetAsync("/admin/config/Transport.aspx").Result);
            Assert.Contains("var _transportSchedules = [", transport);
            Assert.Contains("var _hasDropLocations = false;", transport);

            // The reservation e-mail page hands its script the message for each reservation state.
            var reservation = Site.Text(client.GetAsync("/admin/config/ConfigurationCourrielReservation.aspx").Result);
            Assert.Contains("\"ReservationStateReadyInStorePickupMsg\":", reservation);
            Assert.Contains("\"ReservationStatePreparationDropLocationMsg\":", reservation);

            // The page must answer 200, not a redirect, before its script settings are checked.
            var probance = client.GetAsync("/admin/config/ProbanceConfigPage.aspx").Result;
            Assert.Equal(HttpStatusCode.OK, probance.StatusCode);
            Assert.Contains("var _probanceSettings = {", Site.Text(probance));
        }
            /// <summary>Clicks the maintenance button (with the fields given) and returns the page's text.</summary>
        private static string Click(HttpClient client, string button, Dictionary<string, string> fields = null)
        {
            // The client must be signed in on the copy, since AdminGeneral acts on the whole
            // database. The fields go with the button's post, and the page must answer 200.
            var response = WebForm.Post(client, "/AdminGeneral.aspx", fields ?? new Dictionary<string, string>(), button);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return Site.Text(response);
        }

        private static string Receive(ClientWebSocket socket)
        {
            var buffer = new byte[4096];
            // One receive of at most 4096 bytes, cancelled after 20 seconds. A cancelled receive
            // makes .Result throw, which fails the test.
            var result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token).Result;
            // Only the bytes actually received are decoded.
            return Encoding.UTF8.GetString(buffer, 0, result.Count);
        }

        /// <summary>The server closed the connection (or drops it).</summary>
        private static bool Closed(ClientWebSocket socket)
        {
            try
            {
                // Either a close frame from the server, or a receive that fails or times out after
                // 20 seconds, counts as closed.
                return socket.ReceiveAsync(new ArraySegment<byte>(new byte[4096]), new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token).Result.MessageType == WebSocketMessageType.Close;
            }
            catch (AggregateException)
            {
                // An aborted connection surfaces here as an AggregateException from .Result.
                return true;
            }
        }

        /// <summary>
        /// Formats local time as yyyy-MM-ddTHH:mm:ss, with no fractional seconds or offset, for
        /// dates written inside the JSON data.
        /// </summary>
        private static string Date(DateTime date) => date.ToString("yyyy-MM-ddTHH:mm:ss");

        [Fact]
        public void MaintenanceButtonsTellThePointsOfSaleAndHoldTheServerDown()
        {
            // The Settings permission is not enough for the maintenance page: it must redirect to
            // the login page.
            Assert.StartsWith("/admin/Login.aspx?ReturnUrl=", _copy.SignedIn(Permission.Settings).GetAsync("/AdminGeneral.aspx").Result.Headers.Location?.ToString() ?? "");
            // PrivilegedButton4 is the permission that opens AdminGeneral here and in every later
            // copy test.
            var client = _copy.SignedIn(Permission.PrivilegedButton4);
            using (var socket = new ClientWebSocket())
            {
                // The socket connects to the copy's communication server on /pos before any button
                // is clicked, so it is already connected when each button sends its message.
                socket.ConnectAsync(new Uri($"ws://127.0.0.1:{_copy.CommunicationPort}/pos"), CancellationToken.None).Wait();
                // Each of the next three buttons sends one message to the connected points of
                // sale, and each is received in the order it was sent.
                Click(client, "cmdPosUpdate");
                Assert.Equal("{\"Type\":\"flag\",\"Object\":\"Software\"}", Receive(socket));
                Click(client, "cmdRequestError");
                Assert.Equal("{\"Type\":\"flag\",\"Object\":\"Error\"}", Receive(socket));
                Click(client, "cmdSetDatabaseReset");
                // The database reset is sent as a deleted message with Object Send and Id 0.
                Assert.Equal("{\"Type\":\"deleted\",\"Object\":\"Send\",\"Id\":0}", Receive(socket));

                // The copy has no certificate, so the check reports "Aucun certificat".
                Assert.Matches("Expiration du certificat avant</b> Aucun certificat", Click(client, "cmdCheckSSL"));

                // The box posts itself back checked: the setting is stored and the communication server stops.
                var page = Click(client, "chkSimuateServerDown", new Dictionary<string, string> { ["chkSimuateServerDown"] = "on" });
                Assert.Matches("id=\"[^\"]*chkSimuateServerDown\"[^>]*checked", page);
                // The setting is stored as the text "True" in the copy's database, where it stays
                // for the tests that follow.
                Assert.Equal("True", _copy.Scalar("select [value] from settings where [key] = 'SimulateServerDown'"));
                // The open connection is closed by the server.
                Assert.True(Closed(socket));
                // A new connection must fail. Wait(5000) wraps the refused connection in an
                // AggregateException, so this check comes last in the test.
                Assert.Throws<AggregateException>(() => new ClientWebSocket().ConnectAsync(new Uri($"ws://127.0.0.1:{_copy.CommunicationPort}/pos"), CancellationToken.None).Wait(5000));
            }
        }

        [Fact]
        public void InventoryRecalculationsFollowTheirTransactions()
        {
            var client = _copy.SignedIn(Permission.PrivilegedButton4);
            var u = Unique("inv");
            // A second store, the destination of the transfers below.
            var store2 = _copy.Insert("stores", new { Name = "Magasin " + u, Enable = true });

            // Reservations: the reserved lines of the orders being prepared at the store.
            var reserved = _copy.Insert("Products", new { Code = u + "-R", TitleFr = "Réservé " + u, Inventories = new Dictionary<int, object> { [1] = new { IdStore = 1, Qty = 8, QtyInProcess = 9 } } });
            // An order with status 1 at store 1, with the status in both its JSON and its column.
            // Of its two lines on the product, only the first, 2 units, is reserved.
            _copy.Insert("InternetOrder", new { Status = 1, IdStore = 1, Lines = new[] { new { IdProduct = reserved, Qty = 2, Reserved = true }, new { IdProduct = reserved, Qty = 5, Reserved = false } } },
                new Dictionary<string, object> { ["Status"] = 1 });
            Assert.Contains("produit modifiés", Click(client, "cmdInProcess"));
            // Only the reserved line counts: QtyInProcess goes from 9 to 2.
            Assert.Equal(2m, (decimal)_copy.Get("Products", reserved)["Inventories"]["1"]["QtyInProcess"]);

            // In transfer: what was sent to the store and not received there yet.
            var sent = _copy.Insert("Products", new { Code = u + "-T", TitleFr = "Transféré " + u });
            // Adds an order of the given type, store and date with a single line for the product.
            // Point of sale 0 and subtotal 0 fill columns the recalculations do not read here.
            int Transaction(int type, int idStore, object data, DateTime date, int idProduct, decimal qty, decimal invBefore = 0)
            {
                // [Order] is bracketed because order is a reserved word. Insert pastes the table
                // name as given.
                var id = _copy.Insert("[Order]", data, new Dictionary<string, object> { ["type"] = type, ["idStore"] = idStore, ["idPos"] = 0, ["DateCreated"] = date });
                _copy.Scalar("insert into OrderLine (idOrder, idProduct, Qty, SubTotal, InvBefore, data) values (@o, @p, @q, 0, @i, @d)", new SqlParameter("@o", id), new SqlParameter("@p", idProduct),
                    new SqlParameter("@q", qty), new SqlParameter("@i", invBefore), new SqlParameter("@d", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { IdProduct = idProduct, Qty = qty }))));
                return id;
            }
            // A transfer of 4 units from store 1 to store2 that store2 has not received yet.
            Transaction(3, 1, new { Type = 3, IdStore = 1, IdStoreTransferTo = store2 }, DateTime.Now, sent, 4);
            var receivedTransfer = Transaction(3, 1, new { Type = 3, IdStore = 1, IdStoreTransferTo = store2 }, DateTime.Now, sent, 3);
            // A receiving transaction at store2 names the second transfer through
            // IdTransferReceived, so its 3 units are no longer in transfer.
            Transaction(2, store2, new { Type = 2, IdStore = store2, IdTransferReceived = receivedTransfer }, DateTime.Now, sent, 3);
            Assert.Contains("Inventaire en transfert", Click(client, "cmdRecalculateInTransfer"));
            // Of 4 + 3 units sent, 3 arrived, so store2, keyed by its id, has 4 units in transfer.
            Assert.Equal(4m, (decimal)_copy.Get("Products", sent)["Inventories"][store2.ToString()]["QtyInTransfer"]);

            // Linked product: a product short at the store takes the units it lacks from the one it takes its stock from.
            var bulk = _copy.Insert("Products", new { Code = u + "-B", TitleFr = "Vrac " + u, Inventories = new Dictionary<int, object> { [1] = new { IdStore = 1, Qty = 10 } } });
            // The format takes half a unit of the bulk product per unit and is 3 units short at
            // store 1.
            var format = _copy.Insert("Products", new { Code = u + "-F", TitleFr = "Format " + u, ReInventoryIdProduct = bulk, ReInventoryQty = 0.5, Inventories = new Dictionary<int, object> { [1] = new { IdStore = 1, Qty = -3 } } });
            Assert.Contains("Format " + u, Click(client, "cmdTakeInventoryFromLinkedProduct"));
            // The shortfall of 3 units costs 3 × 0.5 = 1.5 units of bulk: the format goes from −3
            // to 0 and the bulk from 10 to 8.5.
            Assert.Equal(0m, (decimal)_copy.Get("Products", format)["Inventories"]["1"]["Qty"]);
            Assert.Equal(8.5m, (decimal)_copy.Get("Products", bulk)["Inventories"]["1"]["Qty"]);

            // Credit notes: the customer's credit is the sum of its movements.
            var customer = _copy.Insert("customer", new { FirstName = u, Credit = 50 });
            foreach (var amount in new[] { 20m, -5m })
            {
                _copy.Scalar("insert into credit (IdCustomer, Amount, [Date]) values (@c, @a, @d)", new SqlParameter("@c", customer), new SqlParameter("@a", amount), new SqlParameter("@d", DateTime.Now));
            }
            Click(client, "cmdRecalculateCreditNote");
            // 20 + (−5) = 15 replaces the stored 50.
            Assert.Equal(15m, (decimal)_copy.Get("customer", customer)["Credit"]);

            // Inventory since the last count: the counts replayed in order give each line the quantity before it and the stock.
            var counted = _copy.Insert("Products", new { Code = u + "-C", TitleFr = "Compté " + u, Inventories = new Dictionary<int, object> { [1] = new { IdStore = 1, Qty = 99 } } });
            // Two inventory-type lines, two days and one day ago, replayed oldest first.
            var first = Transaction(5, 1, new { Type = 5, IdStore = 1 }, DateTime.Now.AddDays(-2), counted, -10, 99);
            var second = Transaction(5, 1, new { Type = 5, IdStore = 1 }, DateTime.Now.AddDays(-1), counted, 3, 99);
            Assert.Contains("Completed with", Click(client, "cmdRecalculateInventorySinceLastInventory"));
            // The first line starts from 0. With the stock after a line being InvBefore minus Qty,
            // 0 − (−10) gives 10 for the second line.
            Assert.Equal(0m, Convert.ToDecimal(_copy.Scalar("select InvBefore from OrderLine where idOrder = @o", new SqlParameter("@o", first))));
            Assert.Equal(10m, Convert.ToDecimal(_copy.Scalar("select InvBefore from OrderLine where idOrder = @o", new SqlParameter("@o", second))));
            // 10 − 3 = 7 becomes the product's stock at store 1.
            Assert.Equal(7m, (decimal)_copy.Get("Products", counted)["Inventories"]["1"]["Qty"]);
        }

        [Fact]
        public void ProductCleanupsFollowTheirRules()
        {
            var client = _copy.SignedIn(Permission.PrivilegedButton4);
            var u = Unique("prod");
            // Local helpers to add and read rows of Products in the copy.
            int Product(object data) => _copy.Insert("Products", data);
            JObject Read(int id) => _copy.Get("Products", id);

            // Default category: unknown ids and the root go, a category another one descends from goes, the deepest is the default.
            var parent = _copy.Insert("category", new { TitleFr = "Parent " + u, IdParent = 1, Active = true });
            var child = _copy.Insert("category", new { TitleFr = "Enfant " + u, IdParent = parent, Active = true });
            // The product's category list mixes the root, the parent, its child and an unknown id,
            // and its brand points to an unknown category.
            var categorized = Product(new { Code = u + "-K", TitleFr = "Classé " + u, IdCategories = new[] { 1, parent, child, 999999 }, IdCategoryBrand = 888888 });
            var defaultless = Product(new { Code = u + "-D", TitleFr = "Sans défaut " + u, IdCategories = new[] { child } }); // nothing to remove: only the default is set
            // Only the deepest category remains and becomes the default.
            Assert.Contains("catégorie par défault modifiés", Click(client, "cmdSetDefaultCategory"));
            Assert.Equal(new[] { child }, Read(categorized)["IdCategories"].ToObject<int[]>());
            Assert.Equal(child, (int)Read(categorized)["IdCategoryDefault"]);
            Assert.Equal(child, (int?)Read(defaultless)["IdCategoryDefault"]);
            // The unknown brand is cleared to 0.
            Assert.Equal(0, (int)Read(categorized)["IdCategoryBrand"]);

            // Code out of the titles, unless it has no digit, one character or reads as a price.
            var coded = Product(new { Code = "ZX9-" + u, TitleFr = "Chaise ZX9-" + u + " rouge", TitleEn = "ZX9-" + u + " red chair" });
            // A code made only of letters has no digit, so it stays in the title.
            var wordCode = Product(new { Code = "LAMPE" + new string(u.Where(char.IsLetter).ToArray()).ToUpper(), TitleFr = "Lampe" });
            // A code that reads as a price stays in the title.
            var priceCode = Product(new { Code = "12.99", TitleFr = "Bas à 12.99 " + u });
            Assert.Contains("produits modifiés", Click(client, "cmdRemoveProductCodeFromTitle"));
            Assert.Equal("Chaise rouge", (string)Read(coded)["TitleFr"]);
            Assert.Equal("red chair", (string)Read(coded)["TitleEn"]);
            Assert.Equal("Lampe", (string)Read(wordCode)["TitleFr"]);
            Assert.Equal("Bas à 12.99 " + u, (string)Read(priceCode)["TitleFr"]);

            // Brand out of the titles.
            var brand = _copy.Insert("category", new { TitleFr = "Acme" + u, Type = 1, Active = true });
            // The brand's name and the " - " after it are removed from the title.
            var branded = Product(new { Code = u + "-M", TitleFr = "Acme" + u + " - Marteau", IdCategoryBrand = brand });
            Click(client, "cmdRemoveManufacturerFromTitle");
            Assert.Equal("Marteau", (string)Read(branded)["TitleFr"]);

            // Capitalisation: a title typed in capitals is written in lower case, its first letter in capital.
            var capitals = Product(new { Code = u + "-CAP", TitleFr = "TABLE DE CUISINE", TitleEn = "Kitchen TABLE" });
            Click(client, "chkNormalizedProductTitleCapitalization");
            Assert.Equal("Table de cuisine", (string)Read(capitals)["TitleFr"]);
            // The English title is not all capitals, so it is left as it is.
            Assert.Equal("Kitchen TABLE", (string)Read(capitals)["TitleEn"]);

            // Duplicate codes: the product that costs the most is kept.
            var cheap = Product(new { Code = u + "-DUP", TitleFr = "Double 1", CostMaterial = 5 });
            // Two products share one code and differ in CostMaterial, 5 and 9.
            var dear = Product(new { Code = u + "-DUP", TitleFr = "Double 2", CostMaterial = 9 });
            // One product is deleted: the cheaper one.
            Assert.Contains("Delete 1 products", Click(client, "cmdDeleteProductDoubleProductcode"));
            Assert.Null(Read(cheap));
            Assert.NotNull(Read(dear));

            // Invalid data: the inventory of a store that does not exist, a custom field without a value.
            var invalid = Product(new { Code = u + "-INV", TitleFr = "Invalide", Inventories = new Dictionary<int, object> { [1] = new { IdStore = 1, Qty = 1 }, [777777] = new { IdStore = 777777, Qty = 4 } },
                AttributeValues = new Dictionary<int, int[]> { [5] = new int[0] } });
            Click(client, "cmdProductCleanupInvalidData");
            // Only store 1's inventory remains.
            Assert.Equal(new[] { "1" }, ((JObject)Read(invalid)["Inventories"]).Properties().Select(p => p.Name).ToArray());
            Assert.Empty((JObject)Read(invalid)["AttributeValues"]);

            // Custom fields: a field that no longer exists, a value its field does not define.
            var field = _copy.Insert("attributs", new { NameFr = "Couleur " + u, Values = new[] { new { Id = 1, TitleFr = "Rouge" }, new { Id = 2, TitleFr = "Bleu" } } });
            // The product holds value 7, which the field does not define, and a field 999999 that
            // does not exist.
            var valued = Product(new { Code = u + "-ATT", TitleFr = "Valeurs", AttributeValues = new Dictionary<int, int[]> { [field] = new[] { 1, 7 }, [999999] = new[] { 1 } } });
            Assert.Contains("produit(s) modifié(s)", Click(client, "cmdProductCustomAttributCleanup"));
            // Only the known field remains, holding only its defined value 1.
            Assert.Equal(new[] { field.ToString() }, ((JObject)Read(valued)["AttributeValues"]).Properties().Select(p => p.Name).ToArray());
            Assert.Equal(new[] { 1 }, Read(valued)["AttributeValues"][field.ToString()].ToObject<int[]>());
        }

        [Fact]
        public void AttributeCategoryAndStickerMaintenanceFollowTheirRules()
        {
            var client = _copy.SignedIn(Permission.PrivilegedButton4);
            var u = Unique("attr");

            // A field still visible to new products; the button must hide it from them.
            var forNew = _copy.Insert("attributs", new { NameFr = "Nouveau " + u, NotVisibleToNewProduct = false, Values = new[] { new { Id = 1, TitleFr = "a" }, new { Id = 2, TitleFr = "b" } } });
            Click(client, "cmdSetAllAttribNotAssignedToNewProduct");
            Assert.True((bool)_copy.Get("attributs", forNew)["NotVisibleToNewProduct"]);

            // Little used: a field with values set on one active product at most goes; another keeps only the values in use.
            var rare = _copy.Insert("attributs", new { NameFr = "Rare " + u, Values = new[] { new { Id = 1, TitleFr = "x" }, new { Id = 2, TitleFr = "y" } } });
            var common = _copy.Insert("attributs", new { NameFr = "Commun " + u, Values = new[] { new { Id = 1, TitleFr = "x" }, new { Id = 2, TitleFr = "y" }, new { Id = 3, TitleFr = "z" } } });
            // A field with a single value that no product uses, which the button leaves in place.
            var yesNo = _copy.Insert("attributs", new { NameFr = "Bio " + u, Values = new[] { new { Id = 1, TitleFr = "Oui" } } });
            _copy.Insert("Products", new { Code = u + "-1", TitleFr = "Un", AttributeValues = new Dictionary<int, int[]> { [rare] = new[] { 1 }, [common] = new[] { 1 } } });
            _copy.Insert("Products", new { Code = u + "-2", TitleFr = "Deux", AttributeValues = new Dictionary<int, int[]> { [common] = new[] { 2 } } });
            Click(client, "cmdDeleteAtribLittleUsed");
            // The field used on one product at most is deleted.
            Assert.Null(_copy.Get("attributs", rare));
            // common keeps only the values 1 and 2 that products use; value 3 is dropped.
            Assert.Equal(new[] { 1, 2 }, _copy.Get("attributs", common)["Values"].Select(v => (int)v["Id"]).ToArray());
            Assert.NotNull(_copy.Get("attributs", yesNo));

            // A category and its whole subtree made visible again, or cleared of their custom fields.
            var top = _copy.Insert("category", new { TitleFr = "Haut " + u, IdParent = 1, Active = false, AttributeValues = new Dictionary<int, int[]> { [common] = new[] { 1 } } });
            var below = _copy.Insert("category", new { TitleFr = "Bas " + u, IdParent = top, Active = false, AttributeValues = new Dictionary<int, int[]> { [common] = new[] { 2 } } });
            // "2 mise à jour" counts the category and its child.
            Assert.Contains("2 mise à jour", Click(client, "cmdSetVisible", new Dictionary<string, string> { ["txtCategoryToSetVisibleOnline"] = top.ToString() }));
            Assert.True((bool)_copy.Get("category", below)["Active"]);
            Assert.Contains("2 mise à jour", Click(client, "cmdCategoryRemoveAttrib", new Dictionary<string, string> { ["txtCategoryRemoveAttrib"] = top.ToString() }));
            // The child's custom fields are cleared to null.
            Assert.Equal(JTokenType.Null, _copy.Get("category", below)["AttributeValues"].Type);
            // An unknown category is reported by id and nothing is updated.
            Assert.Contains("Catégorie #999999 non trouvé", Click(client, "cmdSetVisible", new Dictionary<string, string> { ["txtCategoryToSetVisibleOnline"] = "999999" }));

            // Brands with a note get their address and note swapped.
            var noted = _copy.Insert("category", new { TitleFr = "Marque " + u, Type = 1, Address = "1 rue " + u, Notes = "note " + u });
            var plain = _copy.Insert("category", new { TitleFr = "Marque2 " + u, Type = 1, Address = "2 rue " + u });
            // Only the brand with a note gets its address and note swapped.
            Click(client, "cmdFlipAddressAndNote");
            Assert.Equal("note " + u, (string)_copy.Get("category", noted)["Address"]);
            Assert.Equal("1 rue " + u, (string)_copy.Get("category", noted)["Notes"]);
            Assert.Equal("2 rue " + u, (string)_copy.Get("category", plain)["Address"]);

            // Labels: the final price printed without its rebate.
            var sticker = _copy.Insert("stickers", new { Name = "Étiquette " + u, Elements = new[] { new { Type = 1, DisplayRebate = true } } });
            Assert.Contains("Modification de l'étiquette:Étiquette " + u, Click(client, "cmdStickerPriceWithNoRebate"));
            // The element no longer displays the rebate.
            Assert.False((bool)_copy.Get("stickers", sticker)["Elements"][0]["DisplayRebate"]);
        }

        [Fact]
        public void CustomerCleanupsFollowTheirRules()
        {
            var client = _copy.SignedIn(Permission.PrivilegedButton4);
            var u = Unique("client");
            // Adds a customer with its JSON and the Newsletter, Email and DateCreated columns, the
            // ones the empty-customer cleanup checks.
            int Customer(object data, DateTime created) => _copy.Insert("customer", data, new Dictionary<string, object> { ["Newsletter"] = false, ["Email"] = null, ["DateCreated"] = created });

            // Old customers with nothing: no order, no points, no credit, no newsletter.
            var old = DateTime.Now.AddMonths(-4);
            var empty = Customer(new { FirstName = "Vide " + u }, old);
            var withPoints = Customer(new { FirstName = "Points " + u, Points = 10 }, old);
            var withOrder = Customer(new { FirstName = "Commande " + u }, old);
            var recent = Customer(new { FirstName = "Récent " + u }, DateTime.Now);
            // An order row in the copy that names withOrder as its customer.
            _copy.Insert("[Order]", new { Type = 1 }, new Dictionary<string, object> { ["type"] = 1, ["idStore"] = 1, ["idPos"] = 0, ["DateCreated"] = DateTime.Now, ["IdCustomer"] = withOrder });
            // Only the old customer with no points, order, credit or newsletter is deleted;
            // points, an order or a recent creation each keep a customer.
            Assert.Contains("clients vides", Click(client, "cmdDeleteCustomer"));
            Assert.Null(_copy.Get("customer", empty));
            Assert.NotNull(_copy.Get("customer", withPoints));
            Assert.NotNull(_copy.Get("customer", withOrder));
            Assert.NotNull(_copy.Get("customer", recent));

            // A ten-digit phone with dots and a seven-digit cell.
            var phones = Customer(new { FirstName = "Tél " + u, Phone = "514.555.1234", Cell = "5551234" }, DateTime.Now);
            Assert.Contains("clients modifiés", Click(client, "cmdNormalizePhone"));
            // Ten digits are written (514) 555-1234 and seven digits 555-1234.
            Assert.Equal("(514) 555-1234", (string)_copy.Get("customer", phones)["Phone"]);
            Assert.Equal("555-1234", (string)_copy.Get("customer", phones)["Cell"]);

            // Wish lists: products that no longer exist come off; a list left empty is deleted.
            var product = _copy.Insert("Products", new { Code = u, TitleFr = "Souhait " + u });
            // This list holds only a product that does not exist, so the list is emptied and
            // deleted.
            var gone = Customer(new { FirstName = "Liste " + u, WishListCode = u, Wishlist = new Dictionary<int, DateTime> { [999999] = DateTime.MinValue } }, DateTime.Now);
            // This list holds one existing product and one unknown product.
            var kept = Customer(new { FirstName = "Liste2 " + u, Wishlist = new Dictionary<int, DateTime> { [product] = DateTime.MinValue, [999998] = DateTime.MinValue } }, DateTime.Now);
            Assert.Contains("1 liste cadeaux effacé", Click(client, "cmdWishListCleanup"));
            // The emptied list becomes null.
            Assert.Equal(JTokenType.Null, _copy.Get("customer", gone)["Wishlist"].Type);
            // Only the existing product remains in the other list.
            Assert.Equal(new[] { product.ToString() }, ((JObject)_copy.Get("customer", kept)["Wishlist"]).Properties().Select(p => p.Name).ToArray());

            // Messages left more than three months ago.
            var oldMessage = _copy.Insert("messages", new { Text = "Vieux " + u, Date = Date(DateTime.Now.AddMonths(-4)) });
            var newMessage = _copy.Insert("messages", new { Text = "Neuf " + u, Date = Date(DateTime.Now.AddDays(-1)) });
            Click(client, "cmdDeleteOldMessage");
            Assert.Null(_copy.Get("messages", oldMessage));
            Assert.NotNull(_copy.Get("messages", newMessage));

            // Promotions whose end has passed.
            var expired = _copy.Insert("Promotions", new { Description = "Finie " + u, InfoValidTo = Date(DateTime.Now.AddDays(-1)) });
            var permanent = _copy.Insert("Promotions", new { Description = "Permanente " + u, IsPermanent = true, InfoValidTo = Date(DateTime.Now.AddDays(-1)) });
            var current = _copy.Insert("Promotions", new { Description = "En cours " + u, InfoValidTo = Date(DateTime.Now.AddDays(10)) });
            Assert.Contains("expired promotions deleted", Click(client, "cmdDeleteExpiredPromotion"));
            Assert.Null(_copy.Get("Promotions", expired));
            Assert.NotNull(_copy.Get("Promotions", permanent));
            Assert.NotNull(_copy.Get("Promotions", current));
        }

        [Fact]
        public void AbandonedCartsSiteMapAndPunchOut()
        {
            var client = _copy.SignedIn(Permission.PrivilegedButton4);
            var u = Unique("panier");
            var email = u + "@example.com";
            // A product with status 0 and price 10.
            var product = _copy.Insert("Products", new { Code = u, TitleFr = "Produit " + u, Price = 10, Status = 0 });

            // Carts left in the last days, with lines, are queued for the scheduler, which e-mails the customer.
            var customer = _copy.Insert("customer", new { FirstName = u, Email = email }, new Dictionary<string, object> { ["Email"] = email, ["DateCreated"] = DateTime.Now });
            // A cart with one line, last modified yesterday.
            var cart = _copy.Insert("InternetOrder", new { Status = 0, IdCustomer = customer, IdStore = 1, Lines = new[] { new { IdProduct = product, Qty = 1, UnitPrice = 10 } } },
                new Dictionary<string, object> { ["Status"] = 0, ["IdCustomer"] = customer, ["DateModified"] = DateTime.Now.AddDays(-1) });
            // An empty cart of the same age, which must not be queued.
            var emptyCart = _copy.Insert("InternetOrder", new { Status = 0, IdCustomer = customer, IdStore = 1 },
                new Dictionary<string, object> { ["Status"] = 0, ["IdCustomer"] = customer, ["DateModified"] = DateTime.Now.AddDays(-1) });
            // With 3 days, carts modified within the last three days are taken.
            Assert.Contains("paniers abandonnés vont recevoir un courriel", Click(client, "cmdAbandonCart", new Dictionary<string, string> { ["txtAbandonCartNbDays"] = "3" }));
            // The cart's id is queued as a SendEmailCartAbandon schedule item.
            Assert.Equal(1, Convert.ToInt32(_copy.Scalar("select count(*) from ScheduleItems where Action = 'SendEmailCartAbandon' and Data = @d", new SqlParameter("@d", cart.ToString()))));
            Assert.Equal(0, Convert.ToInt32(_copy.Scalar("select count(*) from ScheduleItems where Action = 'SendEmailCartAbandon' and Data = @d", new SqlParameter("@d", emptyCart.ToString()))));
            // The scheduler sends the e-mail later, so the mail log is polled every two seconds
            // for up to 90 seconds.
            var until = DateTime.Now.AddSeconds(90);
            while (!Site.MailLog().Contains(email) && DateTime.Now < until) Thread.Sleep(2000);
            Assert.Contains(email, Site.MailLog());

            // The site map is written to the copy's src folder.
            Click(client, "cmdSiteMap");
            var map = File.ReadAllText(Path.Combine(_copy.Folder, "src", "sitemap.xml"));
            // The product's address uses the copy's URL, its id and a slug made from its French
            // title.
            Assert.Contains($"<loc>{_copy.Url}/fr/p/{product}/produit-{u}</loc>", map);

            var employee = _copy.Insert("Employees", new { Username = "punch-" + u });
            // An employee punched in at store 1 three hours ago.
            var online = _copy.Insert("EmployeesOnline", new { IdEmployee = employee, IdStore = 1, DatePunchIn = Date(DateTime.Now.AddHours(-3)) });
            // Punching out removes the employee from EmployeesOnline.
            Assert.Contains("Punch out", Click(client, "cmdPunchOut"));
            Assert.Null(_copy.Get("EmployeesOnline", online));
            // The punch-out leaves exactly one row in Punchs.
            Assert.Equal(1, Convert.ToInt32(_copy.Scalar("select count(*) from Punchs where idEmployee = @e", new SqlParameter("@e", employee))));
            // from is three hours back, so the range still covers the punch-in day when the test
            // runs just after midnight.
            var timesheet = _copy.SignedIn(Permission.OpenCashDrawer | Permission.ManageEmployeePunch).GetStringAsync($"/admin/WebPunch.aspx?from={DateTime.Now.AddHours(-3):yyyy-MM-dd}&to={DateTime.Today:yyyy-MM-dd}").Result;
            Assert.Matches($"punch-{u}</td><td>3:00</td>", timesheet); // the period from the punch-in until the punch-out
        }
            /// <summary>
            /// The copy's database version, read from the Version setting.
            /// </summary>
            private int Version => Convert.ToInt32(_copy.Scalar("select [value] from settings where [key] = 'Version'"));

        private static JArray ApplyAll(HttpClient client)
        {
            // An empty post applies every pending patch step. The answer is an array of steps,
            // each with PatchNumber, Success and Messages.
            var response = client.PostAsync("/api/patch/apply", new StringContent("")).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JArray.Parse(response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void PatchesTakeTheDatabaseAndTheServedFilesFromAnEarlierVersionTo548()
        {
            // The copy's files as an earlier version of the site had them: a robots.txt, a footer with the year in code.
            var robots = Path.Combine(_copy.Folder, "src", "robots.txt");
            File.WriteAllText(robots, "User-agent: *\nDisallow: /admin/\n");
            var master = Path.Combine(_copy.Folder, "src", "fr", "MP.Master");
            File.WriteAllText(master, File.ReadAllText(master).Replace("</body>", "<!-- © <%= DateTime.Today.Year %> TOUS DROITS RÉSERVÉS -->\n</body>"));
            var home = Path.Combine(_copy.Folder, "src", "default.aspx"); // the site root's home page
            File.AppendAllText(home, "<!-- © <%= DateTime.Today.Year %> -->");
            // The database taken back to 515: what the steps after it create taken away.
            _copy.Scalar("drop table ApiKeys; drop table Roles; drop table Sessions; alter table OrderLine drop column Cost");

            var client = _copy.SignedIn(Permission.Administrator);
            // moveto=515 sets the version to 515, and the page then offers patch 516.
            Assert.Contains("Install patch #516", Site.Text(client.GetAsync("/admin/Patch.aspx?moveto=515").Result));
            Assert.Equal(515, Version);

            // The next step: robots.txt of the served copy gets the bots it bans.
            var page = Site.Text(WebForm.Post(client, "/admin/Patch.aspx", new Dictionary<string, string>(), "cmdApplyUpdate"));
            // This step bans robots in the copy's robots.txt, and the page offers the next patch,
            // 517.
            Assert.Contains("Robot PetalBot banni", page);
            Assert.Contains("Install patch #517", page);
            Assert.Equal(516, Version);
            Assert.Contains("User-agent: Bytespider\nDisallow: /", File.ReadAllText(robots).Replace("\r\n", "\n"));

            // Then every pending step, each with its result.
            var steps = ApplyAll(client);
            // Range(516, 32) is 516 through 547. Each PatchNumber is the version the step starts
            // from, so the 32 steps take 516 to 548.
            Assert.Equal(Enumerable.Range(516, 32), steps.Select(t => (int)t["PatchNumber"]));
            Assert.All(steps, t => Assert.True((bool)t["Success"]));
            // One step reports creating the API key table.
            Assert.Contains(steps, t => t["Messages"].Any(m => (string)m["Text"] == "Table des clés API"));
            Assert.Equal(548, Version);
            // ApiKeys and Sessions, dropped above, exist again and are empty.
            Assert.Equal(0, Convert.ToInt32(_copy.Scalar("select count(*) from ApiKeys")));
            Assert.Equal(0, Convert.ToInt32(_copy.Scalar("select count(*) from Sessions")));
            // Throws if the Cost column was not added back.
            _copy.Scalar("select top 1 Cost from OrderLine");
            // Later steps add the Listing pages to robots.txt.
            Assert.Contains("Disallow: /fr/Listing.aspx\nDisallow: /en/Listing.aspx", File.ReadAllText(robots).Replace("\r\n", "\n"));
            // The year written in code in the footer becomes the YearCurrent tag, and the rights
            // text becomes the AllRightReserves tag.
            Assert.Contains("<!-- © <t>YearCurrent</t> <t>AllRightReserves</t> -->", File.ReadAllText(master));
            // The home page's comment is rewritten in place, at the end of the file.
            Assert.EndsWith("<!-- © <t>YearCurrent</t> -->", File.ReadAllText(home));
            // Nothing is left to install.
            Assert.DoesNotContain("Install patch", Site.Text(client.GetAsync("/admin/Patch.aspx").Result));

            // The checkout's own files are untouched.
            Assert.False(File.Exists(Path.Combine(Site.Root, "src", "robots.txt")));
            // The checkout has no robots.txt and its master page has no YearCurrent, so only the
            // copy's files were changed.
            Assert.DoesNotContain("YearCurrent", File.ReadAllText(Path.Combine(Site.Root, "src", "fr", "MP.Master")));
        }

        [Fact]
        public void APatchStepThatFailsLeavesTheVersion()
        {
            var client = _copy.SignedIn(Permission.Administrator);
            // The version is set to 547, leaving one step pending.
            client.GetAsync("/admin/Patch.aspx?moveto=547").Wait();
            Assert.Equal(547, Version);

            // Step 548 creates ApiKeys, which this database holds already: it fails and the version stays.
            var steps = ApplyAll(client);
            // The one pending step fails. The API title names 547, the version the step starts
            // from, while the page names 548, the patch it installs.
            Assert.Single(steps);
            Assert.False((bool)steps[0]["Success"]);
            Assert.Contains(steps[0]["Messages"], m => ((string)m["Title"] ?? "").Contains("Failed to install patch #547"));
            // A failed step leaves the version at 547.
            Assert.Equal(547, Version);
            // The page's button fails in the same way and the version stays at 547.
            Assert.Contains("Failed to install patch #548", Site.Text(WebForm.Post(client, "/admin/Patch.aspx", new Dictionary<string, string>(), "cmdApplyUpdate")));
            Assert.Equal(547, Version);

            // Once ApiKeys is dropped the same step succeeds and the version reaches 548.
            _copy.Scalar("drop table ApiKeys");
            Assert.True((bool)ApplyAll(client).Single()["Success"]);
            Assert.Equal(548, Version);
        }
    }
}
