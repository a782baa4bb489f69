/*
 * Integration tests drive the running admin site through signed-in HTTP clients, then check the
 * results in the database, in the mail sink's log and on a local MailChimp-style API. Each test
 * creates its own rows and marks them with a random eight-character tag. This lets a test find its
 * own data among rows left by other tests and earlier runs. NewCustomer, Gift, Punch and Sale seed
 * the rows, Body checks that a response succeeded and returns its text, and Data reads a row's
 * JSON back. Postback and Scan replay WebForms postbacks, and MailTo reads the newest message sent
 * to an address.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblelor;
using Pos.Shared;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The admin's customer tools (issue 19): automatic e-mails, MailChimp, contest, gift cards, timesheets, POS removal, test data, transaction audit.</summary>
    public class CustomerToolsTests
    {
        /// <summary>
        /// The random suffix for this test's e-mails, names and titles. xUnit creates a new class
        /// instance for every test, so each test gets its own tag.
        /// </summary>
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// The base URL of the MailChimp-style API on the loopback address. MailChimpList stores it
        /// in the _MailChimpUrl setting, so the site and these tests talk to the same server.
        /// </summary>
        private const string MailChimpUrl = "http://127.0.0.1:8193/3.0/";

        private string Email(string name) => name + "." + _tag + "@example.com";

        /// <summary>
        /// Builds the customer's JSON from an e-mail and a French language, then merges the
        /// caller's fields over it, so those fields can add to or replace the defaults. After the
        /// insert it copies Email, Newsletter and contest into their table columns, because several
        /// tests query those columns directly.
        /// </summary>
        private static int NewCustomer(string email, object fields)
        {
            var json = JObject.FromObject(new { Email = email, Lang = "fr" });
            json.Merge(JObject.FromObject(fields));
            var id = Site.Insert("customer", json.ToString(Formatting.None));
            // An absent Newsletter or Contest field casts to a null bool? and so is stored as
            // false. For example, new { FirstName = "Hors" } gives a non-participant who is off
            // the newsletter.
            Site.Scalar("update customer set Email = @e, Newsletter = @n, contest = @c where id = @id", new SqlParameter("@e", email),
                new SqlParameter("@n", (bool?)json["Newsletter"] ?? false), new SqlParameter("@c", (bool?)json["Contest"] ?? false), new SqlParameter("@id", id));
            return id;
        }

        /// <summary>
        /// The data column holds UTF-8 JSON bytes. If there is no row, the scalar is null, and
        /// GetString fails on it instead of returning an empty object.
        /// </summary>
        private static JObject Data(string table, int id) =>
            JObject.Parse(Encoding.UTF8.GetString((byte[])Site.Scalar($"select data from {table} where id = @id", new SqlParameter("@id", id))));

        /// <summary>
        /// The assertion message starts at the first &lt;h1&gt; and shows at most 2500 characters.
        /// When there is no &lt;h1&gt;, IndexOf gives -1 and Math.Max turns that into 0, so the
        /// message shows the start of the text.
        /// </summary>
        private static string Body(HttpResponseMessage response)
        {
            var text = Site.Text(response);
            Assert.True(response.StatusCode == HttpStatusCode.OK, response.StatusCode + " " + text.Substring(Math.Max(0, text.IndexOf("<h1>")), Math.Min(2500, text.Length - Math.Max(0, text.IndexOf("<h1>")))));
            return text;
        }

        // --- 1. Automatic customer e-mails

        /// <summary>The last message the mail sink got for that address: its headers and its body, decoded.</summary>
        private static string MailTo(string email)
        {
            // The sink's log separates messages with "MESSAGE FOLLOWS" and writes each line as
            // b'...'. The last message with a matching To line wins, so repeated sends to one
            // address return the newest. If nothing matches, the message is empty.
            var message = Site.MailLog().Split(new[] { "MESSAGE FOLLOWS" }, StringSplitOptions.None).LastOrDefault(m => m.Contains("b'To: " + email + "'")) ?? "";
            // Keeps only the b'...' lines and strips their two-character prefix and closing quote,
            // so b'Subject: X' becomes Subject: X.
            var lines = message.Replace("\r", "").Split('\n').Where(l => l.StartsWith("b'")).Select(l => l.Substring(2, l.Length - 3)).ToList();
            // The first empty line separates headers from body. If there is none, IndexOf returns
            // -1, so Skip(0) treats every line as body and Take(-1) yields no headers.
            var blank = lines.IndexOf("");
            // The body lines are joined without separators so that a base64 body split across
            // lines decodes as one string.
            var body = string.Concat(lines.Skip(blank + 1));
            if (message.Contains("Content-Transfer-Encoding: base64"))
                body = Encoding.UTF8.GetString(Convert.FromBase64String(body));
            // Returns the headers, one per line, then the body. Tests only look for substrings in
            // this text.
            return string.Join("\n", lines.Take(blank)) + "\n" + body;
        }

        /// <summary>
        /// Saves the French title and HTML of the given communication type, then asks the site to
        /// send it to the address. The save must come first, because the send uses the stored
        /// template. The returned reply is empty when the tests expect success.
        /// </summary>
        private static string SendTest(HttpClient admin, int type, string title, string html, string email)
        {
            // The action name comes last in this URL, so each call appends its action and its own
            // arguments.
            var url = $"/admin/AjaxCommunication.ashx?id={type}&action=";
            Body(admin.PostAsync(url + "setfr&title=" + Uri.EscapeDataString(title), new StringContent(html)).Result);
            return Body(admin.GetAsync(url + "sendEmail&lang=fr&value=" + Uri.EscapeDataString(email)).Result);
        }

        [Fact]
        public void AutomaticEmailIsEditedEnabledAndSentAsTest()
        {
            var email = Email("courriel");
            var idCustomer = NewCustomer(email, new { FirstName = "Lea", LastName = "Courriel" });
            var admin = Site.SignedIn(Permission.ALLOW_CONFIG);
            var url = "/admin/AjaxCommunication.ashx?id=14&action=";
            // getUserId must resolve the test customer's address to its id. This shows the lookup
            // used by sendEmail can find the customer.
            Assert.Equal(idCustomer.ToString(), Body(admin.GetAsync(url + "getUserId&value=" + email).Result));

            // An empty reply from sendEmail means the message went out. MailTo checks its content
            // further down.
            Assert.Equal("", SendTest(admin, 14, "Demande " + _tag, "<p>Texte " + _tag + "</p>", email));
            Assert.Equal("<p>Texte " + _tag + "</p>", Body(admin.GetAsync(url + "getfr").Result));
            Assert.Equal("Demande " + _tag, Body(admin.GetAsync(url + "getTitlefr").Result));
            // Enabling is checked in two places: the Enable flag in row 14's JSON, and the page's
            // checkbox.
            Body(admin.GetAsync(url + "enable&enable=true").Result);
            Assert.True((bool)Data("Communications", 14)["Enable"]);
            // The regex accepts any rendered id ending in chk14, such as a WebForms prefixed id,
            // as long as its input tag also carries checked.
            Assert.Matches("<input[^>]*id=\"[^\"]*chk14\"[^>]*checked", Body(admin.GetAsync("/admin/CommunicationPage.aspx").Result));
            Assert.Contains("Demande " + _tag, Body(admin.GetAsync("/admin/CommunicationEdit.aspx?id=14").Result));

            var mail = MailTo(email);
            Assert.Contains("Subject: Demande " + _tag, mail);
            Assert.Contains("<p>Texte " + _tag + "</p>", mail);
            // An address that has no customer gets the "Aucun client" reply instead of a send.
            Assert.Contains("Aucun client", Body(admin.GetAsync(url + "sendEmail&lang=fr&value=personne." + _tag + "@example.com").Result));
        }

        [Fact]
        public void SentEmailFillsTheTemplatePlaceholders()
        {
            var email = Email("champs");
            NewCustomer(email, new { FirstName = "Lea", LastName = "Champs" + _tag });
            var admin = Site.SignedIn(Permission.ALLOW_CONFIG);

            // Template 13 mixes placeholders and an HTML comment. The expected mail shows {0} as
            // the address and {2} as the full name. The {3:...} fields are filled with fixed
            // sample values, and the comment is removed.
            Assert.Equal("", SendTest(admin, 13, "Bonjour {2}", "<p>{0}|{2}|{3:amount}|{3:barcode}|{3:from}|{3:message}<!-- note --></p>", email));

            var mail = MailTo(email);
            Assert.Contains("Subject: Bonjour Lea Champs" + _tag, mail);
            // Traced example: for address champs.<tag>@example.com, the body becomes that address,
            // then the full name, then 100, 1234567890, Bob and Merci, with no comment left.
            Assert.Contains($"<p>{email}|Lea Champs{_tag}|100|1234567890|Bob|Merci</p>", mail);
        }

        // --- 2. MailChimp

        private static string MailChimp(string method, string path, object body = null)
        {
            // When body is null the request is always a GET through DownloadString, whatever
            // method says. Otherwise the body is sent as JSON with the given verb.
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // Basic authentication with the same key that MailChimpList types into the admin
                // form as txtApiKey.
                client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("test:cle-us12"));
                return body == null ? client.DownloadString(MailChimpUrl + path) : client.UploadString(MailChimpUrl + path, method, JsonConvert.SerializeObject(body));
            }
        }

        /// <summary>
        /// A MailChimp member path uses the MD5 of the lowercased address, written as lowercase
        /// hex. Lowercasing first makes mixed-case spellings of one address map to the same member.
        /// </summary>
        private static string Hash(string email)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(email.ToLowerInvariant())).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// A PUT on the member path creates the member or updates it. status_if_new sets the status
        /// only for a member this call creates, which is how a test seeds an already unsubscribed
        /// member.
        /// </summary>
        private static void PutMember(string list, string email, object fields, string status = "subscribed") =>
            MailChimp("PUT", $"lists/{list}/members/{Hash(email)}", new { email_address = email, status_if_new = status, merge_fields = fields });

        /// <summary>
        /// A very large count fetches the whole list in one page. ToDictionary would throw if the
        /// API ever returned the same address twice.
        /// </summary>
        private static Dictionary<string, JObject> Members(string list) =>
            JObject.Parse(MailChimp("GET", $"lists/{list}/members?count=100000"))["members"].Cast<JObject>().ToDictionary(m => (string)m["email_address"], m => m);

        /// <summary>Signs in, gives the key, chooses the test's new list; the client and the list's id.</summary>
        private (HttpClient, string) MailChimpList()
        {
            // The setting is written only the first time. The site is then restarted, so the
            // address is in effect before any admin page is requested. Later calls skip the
            // restart.
            if (Site.Scalar("select [value] from settings where [key] = '_MailChimpUrl'") == null)
            {
                Site.SetSetting("_MailChimpUrl", MailChimpUrl);
                Site.Restart();
            }
            // Every test gets a new list, so members pushed by other tests never appear in its
            // Members results.
            var list = (string)JObject.Parse(MailChimp("POST", "lists", new { name = "Liste " + _tag }))["id"];
            var admin = Site.SignedIn(Permission.MailChimp);
            // The first post sends only the key, and the page must list the lists, including the
            // new one. The second post also selects the list, and the page then shows its name as
            // the chosen list.
            Assert.Contains("Liste " + _tag, Body(WebForm.Post(admin, "/admin/MailChimpAdmin.aspx", new Dictionary<string, string> { ["txtApiKey"] = "cle-us12" }, "cmdTest")));
            var chosen = Body(WebForm.Post(admin, "/admin/MailChimpAdmin.aspx", new Dictionary<string, string> { ["txtApiKey"] = "cle-us12", ["lstList"] = list }, "cmdTest"));
            Assert.Matches("lblListName\"[^>]*>Liste " + _tag, chosen);
            return (admin, list);
        }

        [Fact]
        public void MailChimpListIsChosenSubscribersPushedAndUnsubscribesPulled()
        {
            var (admin, list) = MailChimpList();
            var subscriber = Email("abonne");
            NewCustomer(subscriber, new { FirstName = "Abonne", Newsletter = true });
            var leaving = Email("parti");
            var idLeaving = NewCustomer(leaving, new { FirstName = "Parti", Newsletter = true });
            // This member exists on the list side as unsubscribed while the customer still has
            // Newsletter set. That is the case cmdSyncUnsubscribe must pull back.
            PutMember(list, leaving, new { FNAME = "Parti" }, "unsubscribed");

            // Pushing newsletter customers must make the subscriber a subscribed member of the
            // chosen list.
            Assert.Contains("Import de", Body(WebForm.Post(admin, "/admin/MailChimpAdmin.aspx", new Dictionary<string, string>(), "cmdTransferToMailChimp")));
            Assert.Equal("subscribed", (string)Members(list)[subscriber]["status"]);

            // Exactly one customer is removed, the unsubscribed one. The next two lines check both
            // the JSON flag and the Newsletter column, because the site must keep them in step.
            Assert.Contains("Client(s) enlevé(s): 1", Body(WebForm.Post(admin, "/admin/MailChimpAdmin.aspx", new Dictionary<string, string>(), "cmdSyncUnsubscribe")));
            Assert.False((bool)Data("customer", idLeaving)["Newsletter"]);
            Assert.Equal(0, Site.Count("select count(*) from customer where id = @id and Newsletter = 1", new SqlParameter("@id", idLeaving)));
        }

        [Fact]
        public void OnlyNewsletterCustomersMissingOrWithAnotherBirthdayArePushed()
        {
            var (admin, list) = MailChimpList();
            var missing = Email("absent");
            // Birthdays are sent as month/day. For example, 1990-03-05 becomes 03/05, as the first
            // assertion below expects.
            NewCustomer(missing, new { FirstName = "Absent", LastName = "Un", Newsletter = true, BirthDay = new DateTime(1990, 3, 5) });
            var sameNoBirthday = Email("pareil");
            NewCustomer(sameNoBirthday, new { FirstName = "Nouveau", Newsletter = true });
            // From here, the seeded members cover three cases. A member with no birthday and a
            // member with the same birthday keep their old FNAME, so they are not pushed again. A
            // member with another birthday (01/01 against 07/04) gets the new name and birthday. A
            // customer who is off the newsletter is never added.
            PutMember(list, sameNoBirthday, new { FNAME = "Ancien" });
            var sameBirthday = Email("memefete");
            NewCustomer(sameBirthday, new { FirstName = "Nouveau", Newsletter = true, BirthDay = new DateTime(1985, 7, 4) });
            PutMember(list, sameBirthday, new { FNAME = "Ancien", BIRTHDAY = "07/04" });
            var otherBirthday = Email("autrefete");
            NewCustomer(otherBirthday, new { FirstName = "Nouveau", Newsletter = true, BirthDay = new DateTime(1985, 7, 4) });
            PutMember(list, otherBirthday, new { FNAME = "Ancien", BIRTHDAY = "01/01" });
            var notSubscribed = Email("nonabonne");
            NewCustomer(notSubscribed, new { FirstName = "Non", Newsletter = false });

            Body(WebForm.Post(admin, "/admin/MailChimpAdmin.aspx", new Dictionary<string, string>(), "cmdTransferToMailChimp"));

            var members = Members(list);
            Assert.Equal("03/05", (string)members[missing]["merge_fields"]["BIRTHDAY"]);
            Assert.Equal("Un", (string)members[missing]["merge_fields"]["LNAME"]);
            Assert.Equal("Ancien", (string)members[sameNoBirthday]["merge_fields"]["FNAME"]);
            Assert.Equal("Ancien", (string)members[sameBirthday]["merge_fields"]["FNAME"]);
            Assert.Equal("Nouveau", (string)members[otherBirthday]["merge_fields"]["FNAME"]);
            Assert.Equal("07/04", (string)members[otherBirthday]["merge_fields"]["BIRTHDAY"]);
            // Customers without Newsletter must be missing from the list altogether, not added
            // with another status.
            Assert.False(members.ContainsKey(notSubscribed));
        }
    
        // --- 3. Contest

        [Fact]
        public void ContestDrawsAWinnerAmongParticipantsAndANewContestClearsThem()
        {
            var admin = Site.SignedIn(Permission.MailChimp);
            // A new contest first clears every participant, so the draw after it must find nobody.
            Body(WebForm.Post(admin, "/admin/Contest.aspx", new Dictionary<string, string>(), "cmdNewContest"));
            Assert.Contains("Pas de participant", Body(WebForm.Post(admin, "/admin/Contest.aspx", new Dictionary<string, string>(), "cmdContest")));
            // Two participants and one non-participant. The phone number is set on only one of
            // them, so the draw's line for each can be told apart.
            var one = NewCustomer(Email("concours1"), new { FirstName = "Un", LastName = "Concours" + _tag, Phone = "5145550101", Contest = true });
            var two = NewCustomer(Email("concours2"), new { FirstName = "Deux", LastName = "Concours" + _tag, Contest = true });
            NewCustomer(Email("horsconcours"), new { FirstName = "Hors", LastName = "Concours" + _tag });

            var page = Body(WebForm.Post(admin, "/admin/Contest.aspx", new Dictionary<string, string>(), "cmdContest"));
            Assert.Contains("Gagnant du concours", page);
            // The draw is random, so either participant's line is accepted. The count of 2 shows
            // the non-participant was not entered.
            Assert.Matches($"(Un Concours{_tag} {Email("concours1")} 5145550101|Deux Concours{_tag} {Email("concours2")})", page);
            Assert.Contains("<span id=\"nbContest\">2</span>", page);

            Body(WebForm.Post(admin, "/admin/Contest.aspx", new Dictionary<string, string>(), "cmdNewContest"));
            // This checks every customer, not just this test's, because a new contest must clear
            // the Contest column across the whole table, along with each JSON flag.
            Assert.Equal(0, Site.Count("select count(*) from customer where contest = 1"));
            Assert.False((bool)Data("customer", one)["Contest"]);
            Assert.False((bool)Data("customer", two)["Contest"]);
        }

        // --- 4. Bulk unsubscribe

        [Fact]
        public void PastedEmailsAreTakenOffTheNewsletterWithTheCount()
        {
            // Two customers to unsubscribe, one already off the newsletter, and one that must keep
            // it.
            var first = NewCustomer(Email("desabo1"), new { Newsletter = true });
            var second = NewCustomer(Email("desabo2"), new { Newsletter = true });
            NewCustomer(Email("desabo3"), new { Newsletter = false });
            var kept = NewCustomer(Email("garde"), new { Newsletter = true });
            var admin = Site.SignedIn(Permission.CustomerManagementEdit);

            // The pasted text mixes newlines, a comma and a name with an address in angle
            // brackets, and ends with an unknown address. The expected count of 2 and the kept
            // customer show the assertions' rule: on the line with angle brackets only the
            // bracketed address is taken. Already-unsubscribed and unknown addresses don't count.
            var text = $"{Email("desabo1")}\nLea <{Email("desabo2")}>, {Email("garde")}\n{Email("desabo3")}\ninconnu.{_tag}@example.com";
            Assert.Contains("Désabonnement de 2 clients", Body(WebForm.Post(admin, "/admin/CustomerUnsubscribeMass.aspx", new Dictionary<string, string> { ["txtEmail"] = text }, "cmdUnsubscribe")));
            Assert.False((bool)Data("customer", first)["Newsletter"]);
            Assert.False((bool)Data("customer", second)["Newsletter"]);
            Assert.True((bool)Data("customer", kept)["Newsletter"]);
            Assert.Equal(0, Site.Count("select count(*) from customer where id in (@a, @b) and Newsletter = 1", new SqlParameter("@a", first), new SqlParameter("@b", second)));
        }

        // --- 5. Gift cards

        private static readonly Random Rnd = new Random();

        /// <summary>
        /// Returns 16 random digits with a leading 9. The lock guards the shared static Random,
        /// which is not thread-safe.
        /// </summary>
        private static string CardNumber()
        {
            lock (Rnd)
                return "9" + string.Concat(Enumerable.Range(0, 15).Select(_ => Rnd.Next(10)));
        }

        /// <summary>
        /// Inserts one movement for a card; a card's balance is the sum of its rows. Customer 0
        /// means no customer, and a null validTo is stored as DBNull.
        /// </summary>
        private static void Gift(string number, decimal amount, int idCustomer = 0, DateTime? validTo = null) =>
            Site.Scalar("insert into gift (number, amount, [date], userid, validto) values (@n, @a, @d, @c, @v)", new SqlParameter("@n", number), new SqlParameter("@a", amount),
                new SqlParameter("@d", DateTime.Now), new SqlParameter("@c", idCustomer), new SqlParameter("@v", (object)validTo ?? DBNull.Value));

        /// <summary>
        /// Resetting a card deletes its rows, so a count of 0 means the card was reset.
        /// </summary>
        private static int GiftRows(string number) => Site.Count("select count(*) from gift where number = @n", new SqlParameter("@n", number));

        /// <summary>Posts the form of the page's HTML back with the fields given by ID: as the change of the field eventId does (AutoPostBack), or with that button.</summary>
        private static string Postback(HttpClient client, string path, string html, Dictionary<string, string> fields, string eventId, bool isButton = false)
        {
            // Gathers every input and select tag from the page's HTML as raw text, for the
            // attribute lookups below.
            var inputs = System.Text.RegularExpressions.Regex.Matches(html, "<(input|select)[^>]*>").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value).ToList();
            // Reads an attribute's HTML-decoded value. It returns an empty string when the tag
            // lacks the attribute.
            string Attr(string tag, string name) => System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"").Groups[1].Value);
            // WebForms renders names such as prefix$txtCardNumber, so an id matches a name exactly
            // or as the part after a $. First throws if nothing matches.
            string NameOf(string id) => inputs.Select(t => Attr(t, "name")).First(n => n == id || n.EndsWith("$" + id));
            // Carries back every hidden field, such as view state, except __EVENTTARGET, which is
            // added below. Current values of selects and text boxes are not carried, so callers
            // must pass every field the server needs.
            var values = inputs.Where(t => Attr(t, "type") == "hidden" && Attr(t, "name") != "__EVENTTARGET").Select(t => new KeyValuePair<string, string>(Attr(t, "name"), Attr(t, "value"))).ToList();
            values.AddRange(fields.Select(f => new KeyValuePair<string, string>(NameOf(f.Key), f.Value)));
            // A button counts as clicked when its name is posted, here with the value ok.
            // Otherwise __EVENTTARGET names the changed control, as an AutoPostBack change does.
            values.Add(isButton ? new KeyValuePair<string, string>(NameOf(eventId), "ok") : new KeyValuePair<string, string>("__EVENTTARGET", NameOf(eventId)));
            return Body(client.PostAsync(path, new FormUrlEncodedContent(values)).Result);
        }

        /// <summary>
        /// Each scan starts from a fresh GET of the page. So whatever remembers the previous scan
        /// must outlive a new page load, which the second-scan test depends on.
        /// </summary>
        private static string Scan(HttpClient client, string path, string fieldId, string value) =>
            Postback(client, path, client.GetStringAsync(path).Result, new Dictionary<string, string> { [fieldId] = value }, fieldId);

        [Fact]
        public void GiftCardsWithABalanceAreListedAndAnEmptyCardIsResetAtOnce()
        {
            var idCustomer = NewCustomer(Email("cadeau"), new { FirstName = "Lea", LastName = "Cadeau" + _tag });
            // the empty card is one of the loyalty program's ("amis" and 8 digits), as the gift card import takes them
            string withBalance = CardNumber(), empty = "amis" + CardNumber().Substring(8), expired = CardNumber();
            // The first card nets 50 - 20 = 30. The amis card nets 10 - 10 = 0. The last card
            // holds 25 but expired yesterday.
            Gift(withBalance, 50, idCustomer);
            Gift(withBalance, -20);
            Gift(empty, 10);
            Gift(empty, -10);
            Gift(expired, 25, 0, DateTime.Today.AddDays(-1));
            var admin = Site.SignedIn(Permission.GiftReinitialize);

            // The page embeds the cards as JSON inside a single-quoted script string. Parsing it
            // as a JSON string literal undoes the escapes before the array itself is parsed.
            var encoded = System.Text.RegularExpressions.Regex.Match(Body(admin.GetAsync("/admin/GiftCards.aspx").Result), "var _giftcards = '(.*?)'").Groups[1].Value;
            var cards = JArray.Parse((string)JToken.Parse("\"" + encoded + "\"")).ToDictionary(c => (string)c["Number"], c => c);
            Assert.Equal(30m, (decimal)cards[withBalance]["Amount"]);
            Assert.Equal("Lea Cadeau" + _tag, (string)cards[withBalance]["Customer"]);
            // Cards with a zero balance and expired cards are both left out of the list.
            Assert.False(cards.ContainsKey(empty));
            Assert.False(cards.ContainsKey(expired));

            // A card with a zero balance is reset on its first scan, and all its rows are deleted.
            Assert.Contains($"La carte cadeau {empty} a été ré-initialisé", Scan(admin, "/admin/GiftReinitialize.aspx", "txtCardNumber", empty));
            Assert.Equal(0, GiftRows(empty));
            // Input that is not a card number is rejected with a format message.
            Assert.Contains("format d'un numéro de carte cadeau", Scan(admin, "/admin/GiftReinitialize.aspx", "txtCardNumber", "abc"));
        }

        [Fact]
        public void ACardWithABalanceIsResetOnlyOnASecondScanInARow()
        {
            string card = CardNumber(), other = CardNumber();
            Gift(card, 40);
            Gift(other, 15);
            var admin = Site.SignedIn(Permission.GiftReinitialize);
            const string page = "/admin/GiftReinitialize.aspx";

            // The first scan of a card with a balance only warns and keeps its row.
            Assert.Contains($"La carte cadeau {card} n'est pas vide", Scan(admin, page, "txtCardNumber", card));
            Assert.Equal(1, GiftRows(card));
            // Scanning a different card breaks the sequence, so the next scan of the first card
            // asks for a rescan instead of resetting.
            Scan(admin, page, "txtCardNumber", other);
            Assert.Contains("Scanner de nouveau", Scan(admin, page, "txtCardNumber", card));
            Assert.Equal(1, GiftRows(card));
            // Two scans in a row of the same card reset it. The other card's row is left alone,
            // and a later scan reports the card as already empty.
            Assert.Contains($"La carte cadeau {card} a été ré-initialisé", Scan(admin, page, "txtCardNumber", card));
            Assert.Equal(0, GiftRows(card));
            Assert.Equal(1, GiftRows(other));
            Assert.Contains("est déjà vide", Scan(admin, page, "txtCardNumber", card));
        }

        // --- 6. Timesheets

        private static int NewStore(string name) => Site.Insert("stores", JsonConvert.SerializeObject(new Store { Name = name, Enable = false }));

        /// <summary>
        /// Inserts a punch as JSON, merging optional extra fields such as corrected times over it.
        /// It then copies the employee, store and punch-in time into the columns that queries and
        /// the timesheet page filter on.
        /// </summary>
        private static int Punch(int idEmployee, string name, int idStore, DateTime from, DateTime to, object more = null)
        {
            var json = JObject.FromObject(new { IdEmployee = idEmployee, Name = name, IdStore = idStore, TimePunchIn = from, TimePunchOut = to });
            if (more != null)
                json.Merge(JObject.FromObject(more));
            var id = Site.Insert("Punchs", json.ToString(Formatting.None));
            Site.Scalar("update Punchs set idEmployee = @e, [date] = @d, idStore = @s where id = @id", new SqlParameter("@e", idEmployee), new SqlParameter("@d", from),
                new SqlParameter("@s", idStore), new SqlParameter("@id", id));
            return id;
        }

        /// <summary>
        /// Builds a query covering a single day, with the same day as from and to.
        /// </summary>
        private static string Range(DateTime day) => $"?from={day:yyyy-MM-dd}&to={day:yyyy-MM-dd}";

        [Fact]
        public void TimesheetShowsAnAddedPeriodWhoseEndMustFollowItsStart()
        {
            var name = "employe-" + _tag;
            var idEmployee = Site.Insert("Employees", JsonConvert.SerializeObject(new Employee { Username = name }));
            var admin = Site.SignedIn(Permission.OpenCashDrawer | Permission.ManageEmployeePunch);
            // Forty days back keeps this day apart from the merge test's day, sixty days back.
            var day = DateTime.Today.AddDays(-40);
            var page = "/admin/WebPunch.aspx" + Range(day);
            // 13:00 to 9:15 ends before it starts. The site must reject it and save no punch.
            var fields = new Dictionary<string, string>
            {
                ["lstAddEmployee"] = idEmployee.ToString(), ["txtAddDate"] = day.ToString("yyyy-MM-dd"),
                ["txtAddFromHours"] = "13", ["txtAddFromMinutes"] = "0", ["txtAddToHours"] = "9", ["txtAddToMinutes"] = "15",
            };
            Assert.Contains("La time de fin doit être après", Body(WebForm.Post(admin, page, fields, "cmdAdd")));
            Assert.Equal(0, Site.Count("select count(*) from Punchs where idEmployee = @e", new SqlParameter("@e", idEmployee)));

            // 9:00 to 12:45 gives 3 h 45 min, which is 3.75 hours. The pattern accepts a comma or
            // a dot as the decimal separator.
            fields["txtAddFromHours"] = "9";
            fields["txtAddToHours"] = "12";
            fields["txtAddToMinutes"] = "45";
            var report = Body(WebForm.Post(admin, page, fields, "cmdAdd"));
            Assert.Contains("Période de temps ajouté", report);
            Assert.Contains("Rapport de feuille de temps", report);
            Assert.Matches($"{name}</td><td>3:45</td><td>3[.,]75</td>", report);
            Assert.Contains("<span class=timeCorrected title='09:00'>09:00</span> → <span class=timeCorrected title='12:45'>12:45</span>", report);
            var id = Convert.ToInt32(Site.Scalar("select id from Punchs where idEmployee = @e", new SqlParameter("@e", idEmployee)));
            // The stored punch-out is the day plus 12.75 hours, which is 12:45.
            Assert.Equal(day.AddHours(12.75), (DateTime)Data("Punchs", id)["TimePunchOut"]);
        }

        [Fact]
        public void PunchesLessThanFiveMinutesApartAtOneStoreAreMergedOnView()
        {
            // Two stores, because punches at different stores must never merge.
            int store = NewStore("Magasin " + _tag), otherStore = NewStore("Autre " + _tag);
            var day = DateTime.Today.AddDays(-60);
            var name = "punch-" + _tag;
            var idEmployee = Site.Insert("Employees", JsonConvert.SerializeObject(new Employee { Username = name }));
            // Gap cases: close starts 3 minutes after first ends at the same store. far starts 20
            // minutes after. elsewhere is 2 minutes after, but at another store. corrected is 1
            // minute after, at that other store, and has a corrected out time.
            var first = Punch(idEmployee, name, store, day.AddHours(8), day.AddHours(12));
            var close = Punch(idEmployee, name, store, day.AddHours(12).AddMinutes(3), day.AddHours(14));
            var far = Punch(idEmployee, name, store, day.AddHours(14).AddMinutes(20), day.AddHours(15));
            var elsewhere = Punch(idEmployee, name, otherStore, day.AddHours(15).AddMinutes(2), day.AddHours(16));
            var corrected = Punch(idEmployee, name, otherStore, day.AddHours(16).AddMinutes(1), day.AddHours(17), new { TimePunchOutCorrected = day.AddHours(17) });
            // forgotten runs into the next morning, and nextDay starts while it is still open.
            var forgotten = Punch(idEmployee, name, store, day.AddHours(17).AddMinutes(30), day.AddHours(31));
            var nextDay = Punch(idEmployee, name, store, day.AddHours(18), day.AddHours(19));

            var admin = Site.SignedIn(Permission.OpenCashDrawer | Permission.ManageEmployeePunch);
            // Only viewing the timesheet triggers the merge; nothing else is posted.
            Body(admin.GetAsync("/admin/WebPunch.aspx" + Range(day)).Result);

            // Only close disappears. It is folded into first, which now ends at 14:00. The other
            // punches and their end times stay as they were, and the merge is logged under the
            // employee's name.
            var left = new HashSet<int>(new[] { first, close, far, elsewhere, corrected, forgotten, nextDay }.Where(id => Site.Count("select count(*) from Punchs where id = @id", new SqlParameter("@id", id)) == 1));
            Assert.Equal(new HashSet<int> { first, far, elsewhere, corrected, forgotten, nextDay }, left);
            Assert.Equal(day.AddHours(14), (DateTime)Data("Punchs", first)["TimePunchOut"]);
            Assert.Equal(day.AddHours(15), (DateTime)Data("Punchs", far)["TimePunchOut"]);
            Assert.Equal(day.AddHours(31), (DateTime)Data("Punchs", forgotten)["TimePunchOut"]);
            Assert.Contains(name, Site.Log("punch-merge"));
        }

        // --- 7. Removing a point of sale

        [Fact]
        public void RemovedPointOfSaleHasItsHistoryMovedToTheOneChosen()
        {
            var idStore = NewStore("Magasin " + _tag);
            var removed = Site.Insert("pos", JsonConvert.SerializeObject(new { Name = "Caisse 1 " + _tag, IdStore = idStore }));
            var kept = Site.Insert("pos", JsonConvert.SerializeObject(new { Name = "Caisse 2 " + _tag, IdStore = idStore }));
            // Two orders, a gift row and a cashier count all point at the POS to be removed, so
            // each must move to the kept POS.
            for (var i = 0; i < 2; i++)
                Site.Scalar("insert into [order] (idStore, idPos, DateCreated, data) values (@s, @p, getdate(), null)", new SqlParameter("@s", idStore), new SqlParameter("@p", removed));
            var card = CardNumber();
            Site.Scalar("insert into gift (number, amount, idPos) values (@n, 10, @p)", new SqlParameter("@n", card), new SqlParameter("@p", removed));
            Site.Scalar("insert into CashierCounts (idStore, idPos, [Date]) values (@s, @p, getdate())", new SqlParameter("@s", idStore), new SqlParameter("@p", removed));
            var admin = Site.SignedIn(Permission.Administration);
            const string path = "/admin/POS_Delete.aspx";

            // Choosing the store lists its POS with their transaction counts. Each later postback
            // passes every selection again, because Postback carries only hidden fields.
            var page = Postback(admin, path, admin.GetStringAsync(path).Result, new Dictionary<string, string> { ["lstStore"] = idStore.ToString() }, "lstStore");
            Assert.Contains($"Caisse 1 {_tag} - 2 transaction(s)", page);
            page = Postback(admin, path, page, new Dictionary<string, string> { ["lstStore"] = idStore.ToString(), ["lstPosToDelete"] = removed.ToString() }, "lstPosToDelete");
            Assert.Contains($"Supprimer Caisse 1 {_tag}", page);
            // Choosing a replacement shows how many transactions would be affected.
            page = Postback(admin, path, page, new Dictionary<string, string> { ["lstStore"] = idStore.ToString(), ["lstPosToDelete"] = removed.ToString(), ["lstPOSTOReplace"] = kept.ToString() }, "lstPOSTOReplace");
            Assert.Contains("Transactions affectés: 2", page);
            // the blank replacement chosen then turns the button off
            Assert.Matches("<input(?=[^>]*cmdDelete\")[^>]*disabled", Postback(admin, path, page, new Dictionary<string, string> { ["lstStore"] = idStore.ToString(), ["lstPosToDelete"] = removed.ToString(), ["lstPOSTOReplace"] = "" }, "lstPOSTOReplace"));
            // Clicking delete with both POS chosen moves the history, as the counts below show. It
            // also removes the POS row and logs both ids.
            page = Postback(admin, path, page, new Dictionary<string, string> { ["lstStore"] = idStore.ToString(), ["lstPosToDelete"] = removed.ToString(), ["lstPOSTOReplace"] = kept.ToString() }, "cmdDelete", true);

            Assert.Contains("Replacement fait sur 2 transaction(s)", page);
            Assert.Contains("Replacement fait sur 1 cartes cadeaux", page);
            Assert.Contains("Replacement fait sur 1 décomptes de caisse", page);
            Assert.Equal(0, Site.Count("select count(*) from pos where id = @p", new SqlParameter("@p", removed)));
            Assert.Equal(2, Site.Count("select count(*) from [order] where idPos = @p", new SqlParameter("@p", kept)));
            Assert.Equal(1, Site.Count("select count(*) from gift where idPos = @p and number = @n", new SqlParameter("@p", kept), new SqlParameter("@n", card)));
            Assert.Equal(1, Site.Count("select count(*) from CashierCounts where idPos = @p", new SqlParameter("@p", kept)));
            Assert.Contains($"\"IdPosDelete\":{removed},\"IdPosReplaced\":{kept}", Site.Log("pos-delete"));
        }

        // --- 8. Test data

        private int NewProduct(ProductType type)
        {
            // A random code, copied into the code column after the insert so lookups by code find
            // the product.
            var code = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var id = Site.Insert("products", JsonConvert.SerializeObject(new { Code = code, TitleFr = "Produit test " + _tag, Price = 12m, Type = type }));
            Site.Scalar("update products set code = @c where id = @id", new SqlParameter("@c", code), new SqlParameter("@id", id));
            return id;
        }

        [Fact]
        public void TestDataMakesStockReceivedSalesAndCustomersSeenInTheSalesList()
        {
            // An enabled store with one POS, a normal product, a service and a customer give the
            // generator something to use.
            var idStore = Site.Insert("stores", JsonConvert.SerializeObject(new Store { Name = "Essai " + _tag, Enable = true }));
            try
            {
                Site.Insert("pos", JsonConvert.SerializeObject(new { Name = "Caisse " + _tag, IdStore = idStore }));
                NewProduct(ProductType.Normal);
                NewProduct(ProductType.Service);
                NewCustomer(Email("essai"), new { FirstName = "Essai" });
                // All permission bits set, since the page touches stock, sales and customers.
                var admin = Site.SignedIn((Permission)~0L);

                // Asks for 2 sales and 3 restocks. The summary line echoes both counts.
                var page = Body(admin.GetAsync("/admin/GenerateData.aspx?NbDays=0&NbSales=2&NbReceiveStock=3").Result);
                Assert.Contains("2 vente. 3 restock.", page);
                // Reads the ids of generated receptions and sales from the report's lines.
                // Receptions only need to exist, but there must be exactly two sales.
                var receptions = System.Text.RegularExpressions.Regex.Matches(page, "Généré reception #(\\d+) avec").Cast<System.Text.RegularExpressions.Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
                var sales = System.Text.RegularExpressions.Regex.Matches(page, "Généré vente #(\\d+) avec").Cast<System.Text.RegularExpressions.Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
                Assert.NotEmpty(receptions);
                Assert.Equal(2, sales.Count);
                foreach (var id in receptions)
                    Assert.Equal((int)TransactionType.Receive_Stock, Convert.ToInt32(Site.Scalar("select type from [order] where id = @id", new SqlParameter("@id", id))));
                foreach (var id in sales)
                {
                    Assert.Equal((int)TransactionType.Sales, Convert.ToInt32(Site.Scalar("select type from [order] where id = @id", new SqlParameter("@id", id))));
                    Assert.True(Site.Count("select count(*) from OrderLine where idOrder = @id", new SqlParameter("@id", id)) > 0);
                    var idCustomer = Convert.ToInt32(Site.Scalar("select IdCustomer from [order] where id = @id", new SqlParameter("@id", id)));
                    // Each sale must appear in the customer's sales list, whose rows carry the
                    // order id in their first column.
                    var list = JObject.Parse(Body(admin.GetAsync("/admin/ajax/SalesList.axd?idCustomer=" + idCustomer).Result));
                    Assert.Contains(list["aaData"], row => (int)row[0] == id);
                }

                // Any customer with a higher id was created by the generator. The first such
                // customer with an example.com address is checked.
                var before = Convert.ToInt32(Site.Scalar("select max(id) from customer"));
                Body(WebForm.Post(admin, "/admin/GenerateData.aspx", new Dictionary<string, string>(), "cmdGenerateCustomer"));
                var made = Data("customer", Convert.ToInt32(Site.Scalar("select min(id) from customer where id > @b and Email like '%@example.com'", new SqlParameter("@b", before))));
                // The generated customer must have a postal code in the letter-digit-letter space
                // digit-letter-digit form, starting with H, G or J, and province QC.
                Assert.Matches("^[HGJ][0-9][A-Z] [0-9][A-Z][0-9]$", (string)made["PostalCode"]);
                Assert.Equal("QC", (string)made["ProvinceCode"]);
            }
            finally
            {
                // Rewrites the store's data with just a closing name and Enable left unset, even
                // when an assertion fails.
                Site.Scalar("update stores set data = @d where id = @id", new SqlParameter("@id", idStore),
                    new SqlParameter("@d", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Store { Name = "fermé " + _tag }))));
            }
        }

        // --- 9. Transaction audit

        /// <summary>A sale at the store on the day: one line of that subtotal, its taxes, paid in cash by that amount.</summary>
        private static int Sale(int idStore, DateTime date, decimal subTotal, decimal tax1, decimal paid)
        {
            // The order total is subtotal plus tax. The cash payment is set on its own, so the
            // test can make debit and credit differ.
            var data = JsonConvert.SerializeObject(new
            {
                Type = TransactionType.Sales, IdStore = idStore, DateCreated = date, Tax1 = tax1, Total = subTotal + tax1,
                Payment = new { Amounts = new Dictionary<string, decimal> { ["Cash"] = paid } },
            });
            // SCOPE_IDENTITY returns a decimal, so it is converted to an int id.
            var id = Convert.ToInt32(Site.Scalar("insert into [order] (type, idStore, DateCreated, data) values (1, @s, @d, @data); select SCOPE_IDENTITY()",
                new SqlParameter("@s", idStore), new SqlParameter("@d", date), new SqlParameter("@data", Encoding.UTF8.GetBytes(data))));
            Site.Scalar("insert into OrderLine (idOrder, idProduct, Qty, UnitPrice, SubTotal, data) values (@o, 0, 1, @u, @u, @data)", new SqlParameter("@o", id), new SqlParameter("@u", subTotal),
                new SqlParameter("@data", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { IdProduct = 0, Qty = 1, UnitPrice = subTotal, SubTotal = subTotal, ProductCode = "X" }))));
            return id;
        }

        [Fact]
        public void AuditListsTheUnbalancedInvoicesOfADayWhoseReportDisagreesWithTheSales()
        {
            var idStore = Site.Insert("stores", JsonConvert.SerializeObject(new Store { Name = "Audit " + _tag, Enable = true }));
            try
            {
                // A random day between 1000 and 5999 days back, so other data is unlikely on the
                // audited day.
                var day = DateTime.Today.AddDays(-1000 - new Random().Next(5000));
                // A balanced sale: 10 + 1.5 = 11.5, paid 11.5, so the audit must not list it.
                Sale(idStore, day.AddHours(10), 10m, 1.5m, 11.5m);
                var admin = Site.SignedIn(Permission.Administrator);
                var url = $"/api/validate-transactions?from={day:yyyy-MM-dd}&to={day:yyyy-MM-dd}";
                Assert.DoesNotContain(JArray.Parse(Body(admin.GetAsync(url).Result)), i => (int)i["T"]["IdStore"] == idStore);

                // An unbalanced sale: a total of 20 with 15 paid. The audit lists only this
                // invoice, with debit 20, credit 15 and difference 5.
                var unbalanced = Sale(idStore, day.AddHours(11), 20m, 0m, 15m);
                var issues = JArray.Parse(Body(admin.GetAsync(url).Result)).Where(i => (int)i["T"]["IdStore"] == idStore).ToList();
                var issue = Assert.Single(issues);
                Assert.Equal(unbalanced, (int)issue["T"]["Id"]);
                Assert.Equal(20m, (decimal)issue["TotalDebit"]);
                Assert.Equal(15m, (decimal)issue["TotalCredit"]);
                Assert.Equal(5m, (decimal)issue["Difference"]);
                // The same URL requested through Site.Get, not the signed-in client, must redirect
                // to the login page.
                Assert.StartsWith("/admin/Login.aspx", Site.Get(url).Headers.Location?.ToString());
            }
            finally
            {
                Site.Scalar("update stores set data = @d where id = @id", new SqlParameter("@id", idStore),
                    new SqlParameter("@d", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Store { Name = "fermé " + _tag }))));
            }
        }

        // --- 10. Reservations

        [Fact]
        public void ReservationsPageOpensOnlyForAnAdministrator()
        {
            // An administrator sees the page, while a general-management user is redirected to the
            // login page.
            Assert.Contains("<h1>Réservations</h1>", Body(Site.SignedIn(Permission.Administrator).GetAsync("/admin/reservations.aspx").Result));
            Assert.StartsWith("/admin/Login.aspx", Site.SignedIn(Permission.GeneralManagement).GetAsync("/admin/reservations.aspx").Result.Headers.Location?.ToString());
        }
    }
}
