using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using Oblelor;
using Pos.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebSite.Tests
{
    /// <summary>The site that ./test starts on a new database (nginx + fastcgi-mono-server4 over the SQL Server stand-in).</summary>
    public static class Site
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080";
        public static readonly string Db = "Data Source=127.0.0.1,14330;Initial Catalog=oblelor;User ID=sa;Password=x;Encrypt=false";
        public static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "src", "Web.config")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        public static HttpClient Client(CookieContainer cookies = null) =>
            new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = cookies ?? new CookieContainer() })
            { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromMinutes(5) };

        public static HttpResponseMessage Get(string path, CookieContainer cookies = null) => Client(cookies).GetAsync(path).Result;

        /// <summary>The page's text as a browser shows it (HTML entities decoded).</summary>
        public static string Text(HttpResponseMessage response) => System.Web.HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);

        public static object Scalar(string sql, params SqlParameter[] parameters)
        {
            using (var c = new SqlConnection(Db))
            {
                c.Open();
                var cmd = new SqlCommand(sql, c);
                cmd.Parameters.AddRange(parameters);
                return cmd.ExecuteScalar();
            }
        }

        public static int Count(string sql, params SqlParameter[] parameters) => Convert.ToInt32(Scalar(sql, parameters));

        /// <summary>Inserts an object as the site stores it (id, data in JSON); returns its id.</summary>
        public static int Insert(string table, string json) =>
            Convert.ToInt32(Scalar($"insert into {table} (data) values (@d); select SCOPE_IDENTITY()",
                new SqlParameter("@d", System.Text.Encoding.UTF8.GetBytes(json))));

        /// <summary>A client signed in at /admin/Login.aspx as a new employee with these permissions (limited to these stores when given).</summary>
        public static HttpClient SignedIn(Permission permissions, params int[] idStores)
        {
            var password = "Secret-" + Guid.NewGuid().ToString("N");
            Insert("Employees", JsonConvert.SerializeObject(new Employee
            {
                Username = "employe-" + Guid.NewGuid().ToString("N").Substring(0, 8), PasswordEncrypted = Employee.ComputeMd5WithSeed(password), Permissions = permissions,
                IdStores = idStores.Length == 0 ? null : new System.Collections.Generic.HashSet<int>(idStores),
            }));
            var client = Client(new CookieContainer());
            var response = WebForm.Post(client, "/admin/Login.aspx?ReturnUrl=%2fadmin%2fDefault.aspx", new System.Collections.Generic.Dictionary<string, string> { ["txtPassword"] = password }, "cmdConnect");
            Assert.Equal("/admin/Default.aspx", response.Headers.Location?.ToString());
            return client;
        }

        public static void SetSetting(string key, string value)
        {
            Scalar("delete from settings where [key] = @k; insert into settings ([key], [value]) values (@k, @v)",
                new SqlParameter("@k", key), new SqlParameter("@v", (object)value ?? DBNull.Value));
        }

        /// <summary>Makes the MySQL database anew on ./start's MariaDB (root, with a password that the import pages name) and runs the script in it: an import's source.</summary>
        public static void MySqlSource(string database, string script)
        {
            using (var conn = new MySql.Data.MySqlClient.MySqlConnection("Server=localhost;Uid=root;Pwd=YOUR_PASSWORD;CharSet=utf8"))
            {
                conn.Open();
                new MySql.Data.MySqlClient.MySqlCommand($"DROP DATABASE IF EXISTS `{database}`; CREATE DATABASE `{database}`; USE `{database}`;", conn).ExecuteNonQuery();
                new MySql.Data.MySqlClient.MySqlScript(conn, script).Execute();
            }
        }

        public static string Log(string name)
        {
            var file = Path.Combine(Root, "src", "App_Data", "Logs", name + ".log");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        /// <summary>The e-mails the mail sink of ./start received.</summary>
        public static string MailLog()
        {
            var run = Environment.GetEnvironmentVariable("RUN_DIR") ?? Path.Combine(Root, ".run", "test");
            var file = Path.Combine(run, "logs", "mail.log");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        /// <summary>The lines of the startup log since the last start.</summary>
        public static string LastStartLog()
        {
            var log = Log("startup");
            return log.Substring(Math.Max(0, log.LastIndexOf("Application_Start", StringComparison.Ordinal)));
        }

        /// <summary>
        /// Starts the application again (as a change of Web.config does, or an administrator's
        /// ?restart=true) and waits until a start begun since has ended and no other start follows
        /// it for three seconds.
        /// </summary>
        public static void Restart(HttpClient administrator = null)
        {
            var touched = DateTime.Now.AddSeconds(-1);
            if (administrator == null)
            {
                File.SetLastWriteTime(Path.Combine(Root, "src", "Web.config"), DateTime.Now);
            }
            else
            {
                Assert.Contains("a redémarré", Text(administrator.GetAsync("/admin/Default.aspx?restart=true").Result));
            }
            var stable = 0;
            var last = DateTime.MinValue;
            for (var i = 0; i < 120 && stable < 3; i++)
            {
                Thread.Sleep(1000);
                try { Get("/ErrorPages/Oups.aspx"); } catch (Exception) { }
                var start = LastStartTime();
                stable = start >= touched && start == last && LastStartLog().Contains("scheduler started") ? stable + 1 : 0;
                last = start;
            }
            Assert.True(stable >= 3, "the application did not start again");
        }

        private static DateTime LastStartTime()
        {
            var log = Log("startup");
            var at = log.LastIndexOf(" Application_Start", StringComparison.Ordinal);
            return at >= 19 && DateTime.TryParse(log.Substring(at - 19, 19), out var time) ? time : DateTime.MinValue;
        }

    }
}
