/*
 * These tests seed stores, products, sales, transfers and punches directly, then sign in with
 * chosen permissions and read the admin report pages. The pages' embedded script variables, JSON
 * handlers and form posts are parsed to check the computed figures. Sales are built by the static
 * Line and Sale helpers with the same rounding as the point of sale, and stored through Save.
 * Every store a test creates is recorded in _stores and deleted in Dispose. Most reports are
 * queried for the single day Range, four days back, so rows from other days stay out of the
 * figures.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblelor;
using Pos.Shared;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>Store and web performance, transfers, the accounting journal, payment modes, referrers, credit notes and the admin/report pages, on data the test saves as the point of sale does.</summary>
    public class StoreReportTests : IDisposable
    {
        /// <summary>
        /// Ids of the stores this instance created, deleted in Dispose; products and transactions
        /// are not removed there.
        /// </summary>
        private readonly List<int> _stores = new List<int>();
        /// <summary>
        /// Six hex characters appended to every name and code, so a test can pick its own rows out
        /// of reports that list every store.
        /// </summary>
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        /// <summary>
        /// Four days before today, shared by all tests; from and to in Range are both this day.
        /// </summary>
        private static readonly DateTime Day = DateTime.Today.AddDays(-4);

        /// <summary>
        /// Inserts an enabled store named with the tag and registers its id for cleanup.
        /// </summary>
        private int NewStore(string name)
        {
            var id = Site.Insert("stores", JsonConvert.SerializeObject(new Store { Name = name + " " + _tag, Enable = true }));
            _stores.Add(id);
            return id;
        }

        /// <summary>
        /// Only the stores are deleted here; the other rows the tests insert stay in the database.
        /// </summary>
        public void Dispose()
        {
            foreach (var id in _stores)
            {
                Site.Scalar("delete from stores where id = @id", new SqlParameter("@id", id));
            }
        }

        /// <summary>
        /// The code is an M followed by eight random hex characters, so each product gets a fresh
        /// code on every call.
        /// </summary>
        private int NewProduct(string title, decimal price, decimal costMaterial, decimal costShipping = 0, char taxCode = 'S')
        {
            var code = "M" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var id = Site.Insert("products", JsonConvert.SerializeObject(new { Code = code, TitleFr = title + " " + _tag, Price = price, CostMaterial = costMaterial, CostShipping = costShipping, TaxCode = taxCode.ToString() }));
            // The code column is set directly after the insert, so the row carries exactly the
            // code the tests later look for.
            Site.Scalar("update products set code = @c where id = @id", new SqlParameter("@c", code), new SqlParameter("@id", id));
            return id;
        }

        /// <summary>A line as the point of sale computes it (TPS 5 %, TVQ 9.975 %).</summary>
        private static TransactionLine Line(int idProduct, decimal qty, decimal price, string code = null)
        {
            // Taxes are computed on the rounded subtotal, each rounded away from zero. For 2 × 10,
            // the subtotal is 20, Tax1 is 1.00 and Tax2 is 1.995, which rounds to 2.00.
            var subTotal = Math.Round(qty * price, 2);
            return new TransactionLine
            {
                IdProduct = idProduct, ProductCode = code, Qty = qty, UnitPrice = price, SubTotal = subTotal,
                Tax1 = Math.Round(subTotal * 0.05m, 2, MidpointRounding.AwayFromZero), Tax2 = Math.Round(subTotal * 0.09975m, 2, MidpointRounding.AwayFromZero),
            };
        }

        /// <summary>A sale of the lines with its taxes, shipping and total, paid by the methods (the last takes the rest).</summary>
        private static Transaction Sale(int idStore, DateTime date, decimal shipping, Dictionary<PaymentMethod, decimal> payments, params TransactionLine[] lines)
        {
            // Shipping goes into the total but is never taxed here; only the line taxes are
            // summed.
            var sale = new Transaction { Type = TransactionType.Sales, IdStore = idStore, DateCreated = date, Employee = "Julie", Lines = lines.ToList(), ShippingCost = shipping };
            sale.Tax1 = lines.Sum(l => l.Tax1);
            sale.Tax2 = lines.Sum(l => l.Tax2);
            // For 2 × 20 with 5 shipping, the total is 40 + 5 + 2.00 + 3.99 = 50.99.
            sale.Total = sale.SubTotalItem + shipping + sale.Tax1 + sale.Tax2;
            sale.Payment = new Payments();
            // Each method gets its stated amount, and a method given 0 gets whatever is still
            // unpaid. The 0 entry must come last: with Debit 10 then Cheque 0 on 34.49, the cheque
            // gets 24.49. A 0 placed first would take the whole total.
            var rest = sale.Total;
            foreach (var p in payments)
            {
                sale.Payment.Amounts[p.Key] = p.Value == 0 ? rest : p.Value;
                rest -= p.Value;
            }
            return sale;
        }

        /// <summary>
        /// One method paying the whole total, through the 0 rule in Sale.
        /// </summary>
        private static Dictionary<PaymentMethod, decimal> Paid(PaymentMethod method) => new Dictionary<PaymentMethod, decimal> { [method] = 0 };

        /// <summary>Saves the transaction as the point of sale does: its row of [Order] and its lines in OrderLine.</summary>
        private static int Save(Transaction t) => ReportTests.Save(t);

        private static string Html(HttpClient client, string path) => ReportTests.Html(client, path);

        /// <summary>The value of a variable the page registers for its script.</summary>
        private static JToken Variable(string html, string name)
        {
            // The capture is lazy and runs up to the first semicolon followed by "var ", "//" or a
            // line break. For "var _x = {\"a\":1};" plus a new line, the parsed JSON is {"a":1}.
            // The captured text must be valid JSON, or the parse throws.
            var match = Regex.Match(html, "var " + name + " = (.*?);(var |//|\\r?\\n)", RegexOptions.Singleline);
            Assert.True(match.Success, name);
            return JToken.Parse(match.Groups[1].Value);
        }

        /// <summary>
        /// A range of one day, so a report sees only what the tests dated on Day.
        /// </summary>
        private string Range => $"from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}";

        /// <summary>
        /// The store gets 2 × 10 sold in store for cash, and 1 × 10 online with 5 shipping and a
        /// score of 4. Three hours are punched, from 9 to 12. The expected row is 20 in store, 10
        /// online, 5 shipping, 3 items, 2 invoices, 1 shipped, RatioDay 4 and 3 hours.
        /// </summary>
        [Fact]
        public void PerformanceGivesEachStoreItsSalesInStoreAndOnlineItsInvoicesScoreAndHours()
        {
            var store = NewStore("Perf");
            var game = NewProduct("Jeu", 10, 4);
            Save(Sale(store, Day.AddHours(10), 0, Paid(PaymentMethod.Cash), Line(game, 2, 10)));
            var web = Sale(store, Day.AddHours(11), 5, Paid(PaymentMethod.CreditCardVisa), Line(game, 1, 10));
            web.IsWeb = true;
            web.DeliveryOption = DeliveryOption.SHIPPING;
            web.Ext.Score = 4;
            Save(web);
            // The punch uses an employee id of 999999 for this store, covering three hours of Day.
            var punch = Site.Insert("Punchs", JsonConvert.SerializeObject(new Punch { IdStore = store, IdEmployee = 999999, TimePunchIn = Day.AddHours(9), TimePunchOut = Day.AddHours(12) }));
            // The employee, date and store are written directly on the inserted row, so the punch
            // falls on Day and this store whatever the insert kept.
            Site.Scalar("update Punchs set idEmployee = 999999, [date] = @d, idStore = @s where id = @id", new SqlParameter("@d", Day.AddHours(9)), new SqlParameter("@s", store), new SqlParameter("@id", punch));
            var client = Site.SignedIn(Permission.FullReport);

            // Without from and to, the page redirects to a range that starts today.
            var redirect = client.GetAsync("/admin/report/PerformanceWeb.aspx").Result;
            Assert.Contains($"from={DateTime.Today:yyyy-MM-dd}", redirect.Headers.Location.ToString());
            var html = Html(client, "/admin/report/PerformanceWeb.aspx?" + Range);
            Assert.Contains("_PerformanceWebData.PerformanceWebPerStore.forEach", html);
            // Selects this store's row among all stores by IdStore.
            var row = Variable(html, "_PerformanceWebData")["PerformanceWebPerStore"].Single(s => (int)s["IdStore"] == store);
            Assert.Equal(new[] { 20m, 10m, 5m, 3m, 2m, 1m, 4m, 3m },
                new[] { "SalesInStore", "SalesOnline", "ShippingFees", "NbItemsSold", "NbInvoices", "NbInvoiceShipped", "RatioDay", "NbHours" }.Select(k => (decimal)row[k]));
            // The in-store sale has no delivery option, and the page files it under ForceCounter.
            Assert.Equal(20m, (decimal)row["SalesInStorePerDeliveryOption"]["ForceCounter"]);
            Assert.Equal(10m, (decimal)row["SalesOnlinePerDeliveryOption"]["SHIPPING"]);
            // The punch is removed by hand because Dispose deletes only stores.
            Site.Scalar("delete from Punchs where id = @id", new SqlParameter("@id", punch));
        }

        /// <summary>
        /// Builds a warehouse and a shop, then a transfer of 3 units of a product costing 4
        /// material and 1 shipping. The line price is 0, so only the product's costs give the
        /// transfer a value.
        /// </summary>
        private (int from, int to, int product) Transfer()
        {
            var from = NewStore("Entrepôt");
            var to = NewStore("Boutique");
            var product = NewProduct("Casse-tête", 20, 4, 1);
            Save(new Transaction { Type = TransactionType.Transfer, IdStore = from, IdStoreTransferTo = to, DateCreated = Day.AddHours(9), Lines = { Line(product, 3, 0) } });
            return (from, to, product);
        }

        /// <summary>
        /// A second transfer carries a code that matches no product. It must still be listed, using
        /// its own description and code, after the known product. The report for the reverse
        /// direction must be empty.
        /// </summary>
        [Fact]
        public void TransferReportListsTheLinesSentFromOneStoreToTheOther()
        {
            var (from, to, product) = Transfer();
            Save(new Transaction { Type = TransactionType.Transfer, IdStore = from, IdStoreTransferTo = to, DateCreated = Day.AddHours(10), Lines = { new TransactionLine { ProductCode = "X" + _tag, Desc = "Disparu " + _tag, Qty = 2 } } });
            var client = Site.SignedIn(Permission.AdvancedReports | Permission.ReportSales | Permission.AccessToOldReports);

            // The report page is computed for Day, and its link must point to the transfer page
            // for this pair of stores. The Replace makes a link written with a bare & match the
            // HTML-escaped form.
            Assert.Contains($"WebPageReportTransfer.aspx?idStoreFrom={from}&amp;idStoreTo={to}", Html(client, $"/admin/ReportPage.aspx?date={Day:yyyy-MM-dd}&Recompute=true").Replace("&idStoreTo", "&amp;idStoreTo"));
            var page = Html(client, $"/admin/WebPageReportTransfer.aspx?idStoreFrom={from}&idStoreTo={to}&" + Range);
            Assert.Contains($"Transfert de Entrepôt {_tag} vers Boutique {_tag}", System.Web.HttpUtility.HtmlDecode(page));
            Assert.Contains("/admin/ReportTransfer.axd", page);
            var rows = (JArray)JObject.Parse(Html(client, $"/admin/ReportTransfer.axd?idStoreFrom={from}&idStoreTo={to}&" + Range))["aaData"];
            // Column 14 holds the title, or the description when no product matches. Every row has
            // 16 columns.
            Assert.Equal(new[] { "Casse-tête " + _tag, "Disparu " + _tag }, rows.Select(r => (string)r[14]));
            Assert.Equal(new[] { 16, 16 }, rows.Select(r => r.Count()));
            Assert.Equal("X" + _tag, (string)rows[1][11]);
            // The report is directional: swapping from and to finds nothing.
            Assert.Empty(JObject.Parse(Html(client, $"/admin/ReportTransfer.axd?idStoreFrom={to}&idStoreTo={from}&" + Range))["aaData"]);
        }

        [Fact]
        public void TransferCostsCarryTheTaxesOfTheProductsCode()
        {
            var (from, to, product) = Transfer();
            // This user is signed in at the sending store, with AdvancedReports only.
            var client = Site.SignedIn(Permission.AdvancedReports, from);

            // Columns 2 to 10 are quantity, material, shipping, a zero column, unit cost, total,
            // the two taxes and the total with taxes. Column 12 is the product's tax code.
            var row = (JArray)((JArray)JObject.Parse(Html(client, $"/admin/ReportTransfer.axd?idStoreFrom={from}&idStoreTo={to}&" + Range))["aaData"]).Single();
            // 3 × (4 material + 1 transport) = 15; TPS 0.75, TVQ 1.50 (1.49625 rounded); 17.25 with taxes.
            Assert.Equal(new[] { 3m, 4m, 1m, 0m, 5m, 15m, 0.75m, 1.50m, 17.25m }, Enumerable.Range(2, 9).Select(i => (decimal)row[i]));
            Assert.Equal("S", (string)row[12]);
            // A user attached to an unrelated store gets an empty body for the same query.
            var other = Site.SignedIn(Permission.AdvancedReports, NewStore("Ailleurs"));
            Assert.Equal("", other.GetAsync($"/admin/ReportTransfer.axd?idStoreFrom={from}&idStoreTo={to}&" + Range).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>Accounts of the journal: sales per store, cash with the cards of the terminal, debit and cheques together, each Visa payment on its own.</summary>
        private static readonly object Accounts = new
        {
            AccountSales = "4000 Ventes {0}", AccountSalesOnline = "4010 Ventes Internet", AccountTPS = "2310 TPS", AccountTVQ = "2320 TVQ", AccountShipping = "4100 Poste",
            Paiements = new object[]
            {
                new { Method = PaymentMethod.DebitOrCredit, Account = "1010 Dépôt {0}" },
                new { Method = PaymentMethod.Debit, Account = "1020 Banque", Group = 1 },
                new { Method = PaymentMethod.Cheque, Account = "1020 Banque", Group = 1 },
                new { Method = PaymentMethod.CreditCardVisa, Account = "1030 Visa", SeparateEntry = true },
            },
        };

        /// <summary>
        /// Sales on Day: 2 × 10 for cash (23.00), 1 × 10 online with 5 shipping by card (16.50),
        /// and 3 × 10 paid 10 debit plus 24.49 cheque (34.49). The credits add to 50 + 10 + 5 +
        /// 3.00 + 5.99 = 73.99, and the payments to 23 + 34.49 + 16.50, so the journal balances.
        /// The day before holds a debit sale of 10 and an unpaid gift card of 25, seen only in the
        /// two-day query.
        /// </summary>
        [Fact]
        public void JournalPostsADayOfSalesOfAStoreBalanced()
        {
            var store = NewStore("Journal");
            var game = NewProduct("Dés", 10, 4);
            Save(Sale(store, Day.AddHours(10), 0, Paid(PaymentMethod.Cash), Line(game, 2, 10)));
            var web = Sale(store, Day.AddHours(11), 5, Paid(PaymentMethod.CreditCardVisa), Line(game, 1, 10));
            web.IsWeb = true;
            var visa = Save(web);
            Save(Sale(store, Day.AddHours(12), 0, new Dictionary<PaymentMethod, decimal> { [PaymentMethod.Debit] = 10, [PaymentMethod.Cheque] = 0 }, Line(game, 3, 10)));
            Save(Sale(store, Day.AddDays(-1).AddHours(12), 0, Paid(PaymentMethod.Debit), Line(game, 1, 10)));
            // A product with the gift card code, and no price or taxes of its own.
            var gift = Site.Insert("products", JsonConvert.SerializeObject(new { Code = "CertificatCadeau", TitleFr = "Carte " + _tag }));
            Save(Sale(store, Day.AddDays(-1).AddHours(13), 0, Paid(PaymentMethod.Debit), new TransactionLine { IdProduct = gift, Qty = 1, UnitPrice = 25, SubTotal = 25 }));
            // The accounts are stored and the site restarted before any client signs in, so every
            // journal request below comes after both.
            Site.SetSetting("_AccountingSetting", JsonConvert.SerializeObject(Accounts));
            Site.Restart();
            var client = Site.SignedIn(Permission.ReportSales);

            // Without a range, the journal page redirects with a from parameter.
            Assert.Contains("from=", client.GetAsync("/admin/AcombaReport.aspx").Result.Headers.Location.ToString());
            var html = Html(client, "/admin/AcombaReport.aspx?" + Range);
            Assert.Contains("_reports.forEach", html);
            // Entries are keyed by description with debit minus credit, so credits are negative.
            // Descriptions must be unique within the store's report.
            var entries = Variable(html, "_reports").Single(r => (string)r["Store"] == "Journal " + _tag)["Entries"]
                .ToDictionary(e => (string)e["Description"], e => (decimal)e["Debit"] - (decimal)e["Credit"]);
            Assert.Equal(-50m, entries["Ventes - Journal " + _tag]);
            Assert.Equal(-10m, entries["Ventes Internet - Journal " + _tag]);
            Assert.Equal(-5m, entries["Poste facturée"]);
            Assert.Equal(-3m, entries["TPS sur ventes"]);
            Assert.Equal(-5.99m, entries["TVQ sur ventes"]);
            // The cash sale posts under the DebitOrCredit account, as the Accounts setting pairs
            // cash with the terminal cards.
            Assert.Equal(23m, entries["DebitOrCredit"]);
            // Debit and cheque share group 1 and post as a single entry of 10 + 24.49.
            Assert.Equal(34.49m, entries["Debit + Cheque"]);
            // A separate-entry method posts one line per invoice, named by the saved transaction
            // id.
            Assert.Equal(16.50m, entries[$"Facture #{visa} CreditCardVisa NOM INCONNU"]);
            Assert.Equal(0m, entries.Values.Sum());

            // With oneEntry, the two days give one report for the store. Its sales are 50 + 10
            // from the previous day = 60; the online sale stays under its own account. The gift
            // card's 25 is credited to unpaid activated gift cards, not to sales.
            var week = Variable(Html(client, $"/admin/AcombaReport.aspx?from={Day.AddDays(-1):yyyy-MM-dd}&to={Day:yyyy-MM-dd}&oneEntry=true"), "_reports")
                .Where(r => (string)r["Store"] == "Journal " + _tag).ToList();
            var merged = Assert.Single(week)["Entries"];
            Assert.Equal(25m, (decimal)merged.Single(e => (string)e["Description"] == "Cartes cadeaux activées non payé")["Credit"]);
            Assert.Equal(-60m, merged.Where(e => (string)e["Description"] == "Ventes - Journal " + _tag).Sum(e => (decimal)e["Debit"] - (decimal)e["Credit"]));
            Assert.Equal(0m, merged.Sum(e => (decimal)e["Debit"] - (decimal)e["Credit"]));
        }

        /// <summary>
        /// Anonymous access redirects to the login page. A signed-in user sees tax code S with
        /// scopes 0 and 1, and a list of payment methods without duplicates that leaves out Change
        /// and InternalCredit.
        /// </summary>
        [Fact]
        public void AccountingSettingsPageShowsTheAccountsPerTaxPaymentMethodAndCategory()
        {
            Assert.Contains("Login.aspx", Site.Client().GetAsync("/admin/AccountingIntegrationPage.aspx").Result.Headers.Location.ToString());
            var client = Site.SignedIn(Permission.AccountingSettings);

            var html = Html(client, "/admin/AccountingIntegrationPage.aspx");
            var taxes = Variable(html, "_accountingSettings")["AccountByTaxCode"];
            Assert.Equal(new[] { 0, 1 }, taxes.Where(t => (string)t["TaxCode"] == "S").Select(t => (int)t["Scope"]).OrderBy(x => x));
            var methods = Variable(html, "_paymentMethodNames").Select(m => (int)m["Id"]).ToList();
            Assert.Contains((int)PaymentMethod.CreditCardVisa, methods);
            Assert.Equal(methods.Distinct(), methods);
            Assert.DoesNotContain((int)PaymentMethod.Change, methods);
            Assert.DoesNotContain((int)PaymentMethod.InternalCredit, methods);
            Assert.NotNull(Variable(html, "_categoriesName"));
            Assert.Contains("_paymentMethodNames.forEach", html);
            Assert.Equal(0m, (decimal)JObject.Parse(Html(client, "/api/AccountingIntegrationSetting?" + Range))["Sales"]);
        }

        /// <summary>
        /// Taxes and shipping are split over the methods in proportion to what each paid. Cash paid
        /// 20 of 50.99 (about 0.392), so its shares are 2.00 → 0.78, 3.99 → 1.57 and 5 → 1.96. The
        /// card's shares are the remainder, and the shares add back to the sale.
        /// </summary>
        [Fact]
        public void PaymentModesSplitTheSalesTaxesAndShippingByMethod()
        {
            // A day no other test uses: the report counts every store's receipts.
            var day = new DateTime(1995, 1, 1).AddDays(new Random().Next(8000));
            // Like every record here, this store is dated on the random day; the report counts all
            // stores.
            var store = NewStore("Modes");
            var game = NewProduct("Billes", 20, 8);
            // 2 × 20 + 5 shipping, TPS 2.00, TVQ 3.99: 50.99, paid 20 cash and 30.99 Visa.
            Save(Sale(store, day.AddHours(10), 5, new Dictionary<PaymentMethod, decimal> { [PaymentMethod.Cash] = 20, [PaymentMethod.CreditCardVisa] = 0 }, Line(game, 2, 20)));
            Save(Sale(store, day.AddDays(1).AddHours(9), 0, Paid(PaymentMethod.Cash), Line(game, 1, 20))); // the next day: not in the report of the day
            // ReportSales alone does not open this page; it needs ReportsPOSPaymentMode.
            Assert.Contains("Login.aspx", Site.SignedIn(Permission.ReportSales).GetAsync("/admin/PaymentMode.aspx").Result.Headers.Location.ToString());
            var client = Site.SignedIn(Permission.ReportsPOSPaymentMode);

            var html = Html(client, $"/admin/PaymentMode.aspx?from={day:yyyy-MM-dd}&to={day:yyyy-MM-dd}");
            Assert.Contains("_SummaryByPaymentMethod.forEach", html);
            var rows = Variable(html, "_SummaryByPaymentMethod").ToDictionary(m => (string)m["Name"]);
            Assert.Equal(new[] { "Comptant", "Visa" }, rows.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 20m, 0.78m, 1.57m, 1.96m }, new[] { "TotalSales", "Tax1", "Tax2", "Transport" }.Select(k => Math.Round((decimal)rows["Comptant"][k], 2)));
            Assert.Equal(new[] { 30.99m, 1.22m, 2.42m, 3.04m }, new[] { "TotalSales", "Tax1", "Tax2", "Transport" }.Select(k => Math.Round((decimal)rows["Visa"][k], 2)));
            Assert.Equal(new[] { 50.99m, 2m, 3.99m, 5m }, new[] { "TotalSales", "Tax1", "Tax2", "Transport" }.Select(k => Math.Round(rows.Values.Sum(r => (decimal)r[k]), 2)));

            // A deposit of 30 paid by Visa, then refunded on a receipt of 2 × 20 paid in cash for the rest: the 30 goes to Visa, the taxes once.
            var customer = Site.Insert("customer", JsonConvert.SerializeObject(new { FirstName = "Dépôt " + _tag }));
            // A deposit line carries no taxes: its subtotal is the amount itself.
            TransactionLine Deposit(decimal amount) => new TransactionLine { ProductCode = "DepotSecurite", Qty = 1, UnitPrice = amount, SubTotal = amount };
            // Day + 2 is a 30 card deposit. Day + 3 is 2 × 20 with taxes, less the 30 deposit: 10
            // + 5.99 = 15.99 in cash. In the day + 3 report, the card is credited with the 30 it
            // paid earlier, and the taxes count once in total.
            foreach (var t in new[] { Sale(store, day.AddDays(2), 0, Paid(PaymentMethod.CreditCardVisa), Deposit(30)), Sale(store, day.AddDays(3), 0, Paid(PaymentMethod.Cash), Line(game, 2, 20), Deposit(-30)) })
            {
                t.IdCustomer = customer;
                Save(t);
            }
            rows = Variable(Html(client, $"/admin/PaymentMode.aspx?from={day.AddDays(3):yyyy-MM-dd}&to={day.AddDays(3):yyyy-MM-dd}"), "_SummaryByPaymentMethod").ToDictionary(m => (string)m["Name"]);
            Assert.Equal(new[] { 15.99m, 30m }, new[] { "Comptant", "Visa" }.Select(k => Math.Round((decimal)rows[k]["TotalSales"], 2)));
            Assert.Equal(new[] { 2m, 3.99m }, new[] { "Tax1", "Tax2" }.Select(k => Math.Round(rows.Values.Sum(r => (decimal)r[k]), 2)));
        }

        /// <summary>Posts the page as a browser does: its hidden fields, the text fields in the fragment of its HTML given (in their order), and the button of that fragment with that text (a submit, or the __doPostBack of its onclick).</summary>
        private static string PostBack(HttpClient client, string path, string html, string fragment, string button, params string[] texts)
        {
            // A missing attribute gives an empty string, because a failed match's group value is
            // empty.
            string Attr(string tag, string name) => System.Web.HttpUtility.HtmlDecode(Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"").Groups[1].Value);
            // Every hidden field of the whole page is posted, including the view state and event
            // fields.
            var values = Regex.Matches(html, "<input[^>]*type=\"hidden\"[^>]*>").Cast<Match>().Select(m => new KeyValuePair<string, string>(Attr(m.Value, "name"), Attr(m.Value, "value"))).ToList();
            var inputs = Regex.Matches(fragment, "<input[^>]*>").Cast<Match>().Select(m => m.Value).ToList();
            // Text inputs are filled in the order they appear in the fragment from texts. There
            // must be at least as many texts as text inputs, or the indexing throws.
            values.AddRange(inputs.Where(t => Attr(t, "type") == "text").Select((t, n) => new KeyValuePair<string, string>(Attr(t, "name"), texts[n])));
            // The clicked control is the first input in the fragment whose value is the button
            // text; if none matches, First throws.
            var clicked = inputs.First(t => Attr(t, "value") == button);
            var postBack = Regex.Match(Attr(clicked, "onclick") ?? "", "__doPostBack\\('([^']*)','([^']*)'\\)");
            // A __doPostBack whose target differs from the button's own name posts as that target,
            // replacing the hidden event fields. Otherwise, including when there is no onclick,
            // the button's name and text are sent as a plain submit.
            if (postBack.Success && postBack.Groups[1].Value != Attr(clicked, "name"))
            {
                values.RemoveAll(v => v.Key == "__EVENTTARGET" || v.Key == "__EVENTARGUMENT");
                values.Add(new KeyValuePair<string, string>("__EVENTTARGET", postBack.Groups[1].Value));
                values.Add(new KeyValuePair<string, string>("__EVENTARGUMENT", postBack.Groups[2].Value));
            }
            else
            {
                values.Add(new KeyValuePair<string, string>(Attr(clicked, "name"), button));
            }
            var response = client.PostAsync(path, new FormUrlEncodedContent(values)).Result;
            // Any status other than OK, such as a redirect, fails the test here.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Returns the last table row containing the text. A null text picks the last row with a
        /// text input, which is the grid's row in edit mode.
        /// </summary>
        private static string GridRow(string html, string text) =>
            Regex.Matches(html, "<tr[^>]*>.*?</tr>", RegexOptions.Singleline).Cast<Match>().Select(m => m.Value).Last(r => text == null ? r.Contains("type=\"text\"") : r.Contains(text));

        /// <summary>
        /// Adding shows an empty edit row, and saving it with the code and name creates the
        /// referrer. A fresh visitor arriving with ?ref=code records one action for it. The
        /// referrer is then renamed through Modifier and Enregistrer, and removed by Supprimer.
        /// </summary>
        [Fact]
        public void ReferrerCodesAreAddedEditedAndDeletedInTheGridAndCountTheirVisits()
        {
            const string path = "/admin/WebPageReferrers.aspx";
            Assert.Contains("Login.aspx", Site.Client().GetAsync(path).Result.Headers.Location.ToString());
            var client = Site.SignedIn(Permission.ManageReferrers);
            var code = "REF" + _tag;

            var added = Html(client, path);
            // This first form is built only from hidden inputs written as name, id, value in that
            // order, with the add button set to its text.
            var form = Regex.Matches(added, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => System.Web.HttpUtility.HtmlDecode(m.Groups[2].Value));
            form[Regex.Match(added, "name=\"([^\"]*cmdAdd)\"").Groups[1].Value] = "Ajouter";
            var count = Site.Count("select count(*) from referrers");
            // The same add is posted by a user holding only UpdateTexts, and the referrer count
            // must not change.
            Site.SignedIn(Permission.UpdateTexts).PostAsync(path, new FormUrlEncodedContent(form)).Wait();
            Assert.Equal(count, Site.Count("select count(*) from referrers")); // a user without the permission adds nothing
            Assert.Contains("_settings.RefDisplayWelcome", added);
            Assert.NotNull(Variable(added, "_settings")["RefDisplayWelcome"]);
            var editing = PostBack(client, path, added, added, "Ajouter");
            var saved = PostBack(client, path, editing, GridRow(editing, null), "Enregistrer", code, "Partenaire " + _tag);
            Assert.Contains("Partenaire " + _tag, saved);
            // The id is the first cell of the row that holds nothing but digits.
            var id = int.Parse(Regex.Match(GridRow(saved, code), "<td>([0-9]+)</td>").Groups[1].Value);
            Assert.Equal(1, Site.Count("select count(*) from referrers where id = @id", new SqlParameter("@id", id)));

            // A new cookie container makes this an anonymous first visit; any status below 400
            // counts as loaded.
            Assert.True((int)Site.Client(new CookieContainer()).GetAsync("/?ref=" + code).Result.StatusCode < 400);
            Assert.Equal(1, Site.Count("select count(*) from ReferrerActions where IdReferrer = @r", new SqlParameter("@r", id)));

            var edited = PostBack(client, path, saved, GridRow(saved, code), "Modifier");
            var renamed = PostBack(client, path, edited, GridRow(edited, code), "Enregistrer", code, "Renommé " + _tag);
            Assert.Contains("Renommé " + _tag, System.Web.HttpUtility.HtmlDecode(renamed));
            // The page is reloaded so the delete is posted from a fresh form, not from the last
            // edit response.
            var page = Html(client, path);
            Assert.DoesNotContain(code, PostBack(client, path, page, GridRow(page, code), "Supprimer"));
            Assert.Equal(0, Site.Count("select count(*) from referrers where id = @id", new SqlParameter("@id", id)));
        }

        /// <summary>
        /// The handler is called without signing in, answering ok both to enable and to the posted
        /// list. The settings table then holds "true" and the list exactly as posted.
        /// </summary>
        [Fact]
        public void ReferralProgrammeIsTurnedOnAndItsSettingsSaved()
        {
            var list = "[{\"Code\":\"" + _tag + "\"}]";
            Assert.Equal("ok", Site.Client().GetStringAsync("/admin/AjaxReferral.ashx?enable=true").Result);
            Assert.Equal("ok", Site.Client().PostAsync("/admin/AjaxReferral.ashx", new FormUrlEncodedContent(new Dictionary<string, string> { ["list"] = list })).Result.Content.ReadAsStringAsync().Result);
            Assert.Equal("true", Site.Scalar("select [value] from settings where [key] = 'EnableReferrals'"));
            Assert.Equal(list, Site.Scalar("select [value] from settings where [key] = 'Referrals'"));
        }

        /// <summary>
        /// The heading names the customer as first and last name. Without idCustomer, the page
        /// shows no heading of this kind. The client is not signed in.
        /// </summary>
        [Fact]
        public void CreditNoteHistoryOpensForACustomerOrAll()
        {
            var name = "Client " + _tag;
            var customer = Site.Insert("customer", JsonConvert.SerializeObject(new { FirstName = "Client", LastName = _tag }));
            var client = Site.Client();

            var page = System.Web.HttpUtility.HtmlDecode(Html(client, "/admin/CreditNotesHistory.aspx?idCustomer=" + customer));
            Assert.Contains("Historique des notes de crédit de " + name, page);
            Assert.DoesNotContain("Historique des notes de crédit de", System.Web.HttpUtility.HtmlDecode(Html(client, "/admin/CreditNotesHistory.aspx?" + Range)));
        }

        /// <summary>
        /// Each report page redirects a user holding only UpdateTexts to the login page, and shows
        /// an h1 to a user with its permission. The older pages in the second loop must redirect
        /// the same user.
        /// </summary>
        [Fact]
        public void ReportPagesOpenBehindTheirChecks()
        {
            var pages = new Dictionary<string, Permission>
            {
                ["Sales"] = Permission.ReportSales, ["Inventory"] = Permission.ReportSales, ["Employees"] = Permission.ReportEmployee,
                ["NotificationsByCustomer"] = Permission.ReportNotifications, ["CustomersSummary"] = Permission.ReportSales, ["InventoryAdjustement"] = Permission.ReportSales,
            };
            var other = Site.SignedIn(Permission.UpdateTexts);
            foreach (var page in pages)
            {
                Assert.Contains("Login.aspx", other.GetAsync($"/admin/report/{page.Key}.aspx?{Range}").Result.Headers.Location.ToString());
                Assert.Contains("<h1>", Html(Site.SignedIn(page.Value), $"/admin/report/{page.Key}.aspx?{Range}"));
            }
            foreach (var page in new[] { "ReportCashierCounts", "ReportProductsSales", "SalesStats", "report/PerformanceWeb" })
            {
                // When there is no redirect, the page name stands in for the location, and the
                // assertion then fails naming that page.
                Assert.Contains("Login.aspx", other.GetAsync($"/admin/{page}.aspx?{Range}").Result.Headers.Location?.ToString() ?? page);
            }
            var sales = Site.SignedIn(Permission.ReportSales);
            Assert.Equal(false, (bool)Variable(Html(sales, "/admin/report/Sales.aspx"), "_displayBarcodes"));
            // Without a range, the customers summary redirects to seven days, from to from + 6,
            // and the from day lies within the last six days.
            var week = sales.GetAsync("/admin/report/CustomersSummary.aspx").Result.Headers.Location.ToString();
            var from = DateTime.Parse(Regex.Match(week, "from=([0-9-]+)").Groups[1].Value);
            Assert.Equal(from.AddDays(6), DateTime.Parse(Regex.Match(week, "to=([0-9-]+)").Groups[1].Value));
            Assert.InRange((DateTime.Today - from).TotalDays, 0, 6);
        }
    }
}
