/*
 * Exercises sign-in against a running site, through HTTP clients that keep cookies between calls,
 * and checks the results in the database and the mail log. Admin tests first store an employee
 * with a seeded password hash and then post only a password to the admin login form. Later
 * requests reuse that client's cookie container, so they carry the session. Customer tests cover
 * the e-mail and password login, and the reset code that is mailed and then used to change a
 * password. The last test calls the hash and permission helpers directly, without the site.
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
using Oblelor;
using Pos.Shared;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>Employees and customers sign in; the admin master page, the password pages and the admin shell pages.</summary>
    public class SignInTests
    {
        /// <summary>
        /// Builds the row's JSON by string interpolation without escaping, so a username or hash
        /// holding a quote would break it; the flags go in as their numeric value.
        /// </summary>
        private static int AddEmployee(string username, string password, Permission permissions) =>
            Site.Insert("Employees", $"{{\"Username\":\"{username}\",\"PasswordEncrypted\":\"{Employee.ComputeMd5WithSeed(password)}\",\"Permissions\":{(long)permissions}}}");

        /// <summary>
        /// Posts nothing but the password, since the admin form finds the employee by password
        /// alone. The session cookie lands in the given container, so later calls on the returned
        /// client are signed in.
        /// </summary>
        private static HttpClient SignedIn(string password, CookieContainer cookies)
        {
            var client = Site.Client(cookies);
            var response = WebForm.Post(client, "/admin/Login.aspx?ReturnUrl=%2fadmin%2fDefault.aspx", new Dictionary<string, string> { ["txtPassword"] = password }, "cmdConnect");
            // The null-conditional keeps a missing redirect as a failed assertion rather than a
            // NullReferenceException.
            Assert.Equal("/admin/Default.aspx", response.Headers.Location?.ToString());
            return client;
        }

        [Fact]
        public void EmployeeSignsInWithPasswordAndOut()
        {
            AddEmployee("marie", "Secret-marie", Permission.GeneralManagement);
            var cookies = new CookieContainer();
            var client = SignedIn("Secret-marie", cookies);
            var home = client.GetAsync("/admin/Default.aspx").Result;
            Assert.Equal(HttpStatusCode.OK, home.StatusCode);
            Assert.Contains("Déconnexion", Site.Text(home));
            // The page must contain the script that hides the multi-store elements.
            Assert.Contains("$('.multi-store').hide();", Site.Text(home));
            // A return address on another site leads to the admin's home instead.
            var outside = WebForm.Post(Site.Client(new CookieContainer()), "/admin/Login.aspx?ReturnUrl=https%3a%2f%2fautre.example%2fadmin%2f", new Dictionary<string, string> { ["txtPassword"] = "Secret-marie" }, "cmdConnect");
            // With a ReturnUrl on another host, the form sends the user to "/admin/" rather than
            // to that host.
            Assert.Equal("/admin/", outside.Headers.Location.ToString());

            client.GetAsync("/admin/Login.aspx?action=Logout").Wait();
            // Once signed out, the same cookies no longer open the admin home, which redirects
            // back to login with a ReturnUrl.
            Assert.StartsWith("/admin/Login.aspx?ReturnUrl=", client.GetAsync("/admin/Default.aspx").Result.Headers.Location.ToString());
        }

        [Fact]
        public void WrongPasswordAndMissingPermissionAreRefused()
        {
            // No employee has this password, so the form shows its error instead of redirecting.
            var wrong = WebForm.Post(Site.Client(), "/admin/Login.aspx", new Dictionary<string, string> { ["txtPassword"] = "nobody's" }, "cmdConnect");
            Assert.Contains("Ce mot de passe ne correspond pas à aucun compte.", Site.Text(wrong));

            AddEmployee("caissier", "Secret-caissier", Permission.OpenCashDrawer);
            // An employee with only OpenCashDrawer can still sign in, because SignedIn sees the
            // usual redirect.
            var client = SignedIn("Secret-caissier", new CookieContainer());
            // Without the needed permission, both the admin home and the restart command send the
            // client back to login.
            Assert.StartsWith("/admin/Login.aspx?ReturnUrl=", client.GetAsync("/admin/Default.aspx").Result.Headers.Location.ToString());
            Assert.StartsWith("/admin/Login.aspx?ReturnUrl=", client.GetAsync("/admin/Security.aspx?restart=true").Result.Headers.Location.ToString());
        }

        /// <summary>A pass as the point-of-sale program writes it in its e-mailed links (Encryption.DecryptWithDate reads it): the value and its expiry, AES under the key's SHA-256.</summary>
        internal static string Link(string key, string value, DateTime expiry)
        {
            // The .NET Aes default is CBC with PKCS7 padding and a fresh random IV. A 32-byte
            // SHA-256 key makes it AES-256.
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                // The plaintext is the UTC expiry in round-trip "o" form, a '|' and then the
                // value, so the reader can split at the first '|'.
                var plain = Encoding.UTF8.GetBytes(expiry.ToUniversalTime().ToString("o") + "|" + value);
                var cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                // The IV goes in front of the ciphertext so it can be read back before decrypting.
                // The Base64 is URL-encoded because '+', '/' and '=' would be damaged in a query
                // string.
                return HttpUtility.UrlEncode(Convert.ToBase64String(aes.IV.Concat(cipher).ToArray()));
            }
        }

        [Fact]
        public void EmailedLinkSignsInUntilItExpires()
        {
            AddEmployee("lien", "Secret-lien", Permission.GeneralManagement);
            AddEmployee("patron", "Secret-patron", Permission.Administrator | Permission.GeneralManagement);
            // Both the key given to Link and the site setting are "clef-de-test"; a pass made with
            // any other key would not match the site's.
            Site.SetSetting("_EncryptionKey", "clef-de-test");
            // The restart must be made by an administrator's client, so "patron" is created for
            // it.
            Site.Restart(SignedIn("Secret-patron", new CookieContainer()));
            // The pass carries the stored password hash, not the password itself.
            var hash = Employee.ComputeMd5WithSeed("Secret-lien");

            var cookies = new CookieContainer();
            var client = Site.Client(cookies);
            var valid = client.GetAsync("/admin/Login.aspx?ReturnUrl=%2fadmin%2fDefault.aspx&pass=" + Link("clef-de-test", hash, DateTime.Now.AddHours(1))).Result;
            Assert.Equal("/admin/Default.aspx", valid.Headers.Location.ToString());
            Assert.Equal(HttpStatusCode.OK, client.GetAsync("/admin/Default.aspx").Result.StatusCode);
            // With a pass, an outside ReturnUrl leads to "/", while the password form led to
            // "/admin/".
            var outside = Site.Get("/admin/Login.aspx?ReturnUrl=https%3a%2f%2fautre.example%2fadmin%2f&pass=" + Link("clef-de-test", hash, DateTime.Now.AddHours(1)));
            Assert.Equal("/", outside.Headers.Location.ToString());

            var expired = Site.Client(new CookieContainer());
            // An expiry one minute in the past makes the same pass fail.
            var old = expired.GetAsync("/admin/Login.aspx?ReturnUrl=%2fadmin%2f&pass=" + Link("clef-de-test", hash, DateTime.Now.AddMinutes(-1))).Result;
            // A failed pass redirects to login with a url parameter, and that page explains that
            // the link has expired.
            Assert.StartsWith("/admin/Login.aspx?url=", old.Headers.Location.ToString());
            Assert.Contains("Lien expiré", Site.Text(expired.GetAsync(old.Headers.Location).Result));
        }

        [Fact]
        public void CustomerSignsInAndOut()
        {
            // The row is stored with a mixed-case Email, and sign-in below uses lower case, so
            // matching e-mail must ignore case.
            var id = Site.Insert("customer", "{\"Email\":\"Client@Example.com\",\"Password\":\"" + Oblelor.Security.UtilCrypto.ComputeMd5("motdepasse") + "\"}");
            // This also writes the e-mail into the Email column, which the insert alone may not
            // fill.
            Site.Scalar("update customer set Email = 'Client@Example.com' where id = @id", new SqlParameter("@id", id));
            var cookies = new CookieContainer();
            var client = Site.Client(cookies);

            var wrong = WebForm.Post(client, "/fr/Login.aspx", new Dictionary<string, string> { ["txtEmail"] = "client@example.com", ["txtPassword"] = "autre" }, "cmdLoggin");
            Assert.Contains("Courriel ou mot de passe invalide.", Site.Text(wrong));

            var right = WebForm.Post(client, "/fr/Login.aspx", new Dictionary<string, string> { ["txtEmail"] = "client@example.com", ["txtPassword"] = "motdepasse" }, "cmdLoggin");
            Assert.Equal("/fr/", right.Headers.Location.ToString());
            // The login status handler answers JSON, and IsLogged shows whether the session holds
            // a customer.
            Assert.Contains("\"IsLogged\":true", client.GetStringAsync("/ajax/loginStatus.axd").Result);

            // Logout redirects to the language root and clears the session, as the next status
            // call shows.
            Assert.Equal("/fr/", client.GetAsync("/fr/Login.aspx?Action=logout").Result.Headers.Location.ToString());
            Assert.Contains("\"IsLogged\":false", client.GetStringAsync("/ajax/loginStatus.axd").Result);
        }

        [Fact]
        public void ForgottenPasswordIsChangedFromTheEmailedLink()
        {
            var id = Site.Insert("customer", "{\"Email\":\"oubli@example.com\"}");
            Site.Scalar("update customer set Email = 'oubli@example.com' where id = @id", new SqlParameter("@id", id));
            var client = Site.Client(new CookieContainer());
            WebForm.Post(client, "/fr/ForgotPassword.aspx", new Dictionary<string, string> { ["txtPasswordRecovery"] = "oubli@example.com" }, "cmdLostPassword");

            // The reset code is kept in passwordReset, and the mailed link must carry that same
            // code.
            var code = Site.Scalar("select passwordReset from customer where id = @id", new SqlParameter("@id", id)).ToString();
            Assert.Contains("Password_Change.aspx?code=" + code, Site.MailLog());

            var changed = WebForm.Post(client, "/fr/Password_Change.aspx?code=" + code,
                new Dictionary<string, string> { ["txtPassword"] = "nouveau", ["txtPasswordConfirm"] = "nouveau" }, "cmdSave");
            Assert.Equal(HttpStatusCode.Redirect, changed.StatusCode);
            // The customer's fields sit as UTF-8 JSON in the binary data column, so the new
            // password's plain MD5 is searched in the decoded text.
            Assert.Contains("\"Password\":\"" + Oblelor.Security.UtilCrypto.ComputeMd5("nouveau") + "\"",
                Encoding.UTF8.GetString((byte[])Site.Scalar("select data from customer where id = @id", new SqlParameter("@id", id))));
            // Using the code sets passwordReset back to NULL, so the link works only once.
            Assert.Equal(DBNull.Value, Site.Scalar("select passwordReset from customer where id = @id", new SqlParameter("@id", id)));
        }

        [Fact]
        public void AdminShellPages()
        {
            AddEmployee("gerant", "Secret-gerant", Permission.GeneralManagement | Permission.StoreEdit);
            var client = SignedIn("Secret-gerant", new CookieContainer());
            // SCOPE_IDENTITY returns a decimal, hence Convert.ToInt32 rather than a cast.
            var idComputer = Convert.ToInt32(Site.Scalar("insert into Computers (ComputerName, pos) values ('CAISSE-1', 1); select SCOPE_IDENTITY()"));

            // A plain GET with auth=true marks the computer as authorized.
            client.GetAsync($"/admin/Security.aspx?id={idComputer}&auth=true").Wait();
            Assert.True((bool)Site.Scalar("select Authorized from Computers where id = @id", new SqlParameter("@id", idComputer)));
            Assert.Contains("CAISSE-1", client.GetStringAsync("/admin/AjaxComputers.ashx").Result);

            Assert.Contains("from=9.68.5.0", client.GetAsync("/admin/Versions.aspx").Result.Headers.Location.ToString());
            Assert.Equal(HttpStatusCode.OK, client.GetAsync("/admin/MemoryStats.aspx").Result.StatusCode);

            // The file is sent in the "files[]" part, named note.txt.
            var upload = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes("bonjour")), "files[]", "note.txt" } };
            var stored = client.PostAsync("/admin/FileUpload.ashx", upload).Result.Content.ReadAsStringAsync().Result;
            // The JSON reply escapes slashes as "\/", so they are turned back into '/' before the
            // URL is used.
            var url = Regex.Match(stored, "\"url\":\"([^\"]*)\"").Groups[1].Value.Replace("\\/", "/");
            // The stored name may carry a suffix after "note", but it stays in /files/ and ends
            // with .txt.
            Assert.Matches("/files/note[^/]*\\.txt$", url);
            // Only the path and query are used, so the request goes to the client's own site.
            Assert.Equal("bonjour", client.GetStringAsync(new Uri(url).PathAndQuery).Result);
        }

        [Fact]
        public void PasswordHashAndPermissionFlags()
        {
            // The seeded hash is deterministic, yet differs from plain MD5, and is 32 lowercase
            // hex characters.
            Assert.Equal(Employee.ComputeMd5WithSeed("abc"), Employee.ComputeMd5WithSeed("abc"));
            Assert.NotEqual(Oblelor.Security.UtilCrypto.ComputeMd5("abc"), Employee.ComputeMd5WithSeed("abc"));
            Assert.Matches("^[0-9a-f]{32}$", Employee.ComputeMd5WithSeed("abc"));

            var employee = new Employee { Permissions = Permission.SALES | Permission.Stores };
            // These checks pass only if SALES and Stores each cover finer flags, and if
            // HasPermission requires every requested flag: adding Payment, which neither covers,
            // makes it false.
            Assert.True(employee.HasPermission(Permission.ReportSales));
            Assert.True(employee.HasPermission(Permission.SalesReport | Permission.StoreEdit));
            Assert.False(employee.HasPermission(Permission.ReportSales | Permission.Payment));
            Assert.False(employee.HasPermission(Permission.Administrator));
            // A null stored hash with a null input counts as having no password.
            Assert.False(new Employee { PasswordEncrypted = null }.HasPassword(null));
        }
    }
}
