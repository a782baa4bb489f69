/*
 * Tests the admin sales reports by writing sales straight into the Order and OrderLine tables the
 * way the point of sale does, then reading the report pages, their JSON endpoints and their
 * downloads through a client signed in with chosen permissions. Store, category and product names
 * end with _tag, which is how Row and Find pick out this test's columns and rows among other data.
 * Line and Sale compute amounts and taxes so each expected figure can be traced by hand. Save
 * writes them, and Html, Json, Row, Amount and Chart read the answers back. Stores made by
 * NewStore are deleted in Dispose, and tests that change a setting restore it in finally.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblelor;
using Pos.Shared;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The admin sales reports, on sales that the test saves as the point of sale does.</summary>
    public class ReportTests : IDisposable
    {
        /// <summary>
        /// Ids of the stores this instance created; Dispose deletes them.
        /// </summary>
        private readonly List<int> _stores = new List<int>();
        /// <summary>
        /// Six hex digits of a new GUID. It differs for each test, since xUnit makes one instance
        /// per test.
        /// </summary>
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        /// <summary>
        /// Midnight three days ago. Sales placed at Day.AddHours(n) fall inside that one report
        /// day, and the report links to the days before and after it.
        /// </summary>
        private static readonly DateTime Day = DateTime.Today.AddDays(-3);

        /// <summary>An active store; the test deletes it at its end, so that the other tests see the stores they expect.</summary>
        private int NewStore(string name)
        {
            // The tag is appended to the name, and the id is remembered for deletion.
            var id = Site.Insert("stores", JsonConvert.SerializeObject(new Store { Name = name + " " + _tag, Enable = true }));
            _stores.Add(id);
            return id;
        }

        public void Dispose()
        {
            // Only the stores are removed. The orders, products and categories stay, kept apart
            // from other tests by the tag in their names.
            foreach (var id in _stores)
            {
                Site.Scalar("delete from stores where id = @id", new SqlParameter("@id", id));
            }
        }

        /// <summary>
        /// The tag is appended to the title. The type defaults to an ordinary category; the brand
        /// test passes Supplier.
        /// </summary>
        private int NewCategory(string title, int idParent, WebSite.CategoryType type = WebSite.CategoryType.Category) =>
            Site.Insert("category", JsonConvert.SerializeObject(new { TitleFr = title + " " + _tag, IdParent = idParent, Type = type }));

        private int NewProduct(string title, decimal price, decimal cost, char taxCode = 'S', int idCategory = 0, int idBrand = 0, object inventories = null, BulkUnit unit = BulkUnit.Unknown)
        {
            // A fresh random code for each product, so codes do not collide across tests or runs.
            var code = "R" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var id = Site.Insert("products", JsonConvert.SerializeObject(new
            {
                Code = code, TitleFr = title + " " + _tag, Price = price, CostMaterial = cost, TaxCode = taxCode.ToString(), Unit = unit,
                IdCategoryDefault = idCategory, IdCategories = idCategory == 0 ? new int[0] : new[] { idCategory }, IdCategoryBrand = idBrand, Inventories = inventories,
            }));
            // The code is then written directly into the row, so the product carries exactly the
            // code given here. ChosenProductsAreSavedThenGiveTheirSalesPerStore reads it back.
            Site.Scalar("update products set code = @c where id = @id", new SqlParameter("@c", code), new SqlParameter("@id", id));
            return id;
        }

        /// <summary>A line as the point of sale computes it: its amount, its taxes (TPS 5 %, TVQ 9.975 % for the code S, TPS alone for F, none for Z), its cost.</summary>
        private static TransactionLine Line(int idProduct, decimal qty, decimal price, char taxCode = 'S', decimal cost = 0)
        {
            // Example: 2 at 10 with code S gives a subtotal of 20, Tax1 = 1.00, Tax2 = 1.995
            // rounded away from zero to 2.00, and a cost of 2 × 4 = 8. A negative quantity, as in
            // a return, makes every amount negative.
            var subTotal = Math.Round(qty * price, 2);
            return new TransactionLine
            {
                IdProduct = idProduct, Qty = qty, UnitPrice = price, SubTotal = subTotal, Cost = qty * cost,
                Tax1 = taxCode == 'Z' ? 0 : Math.Round(subTotal * 0.05m, 2, MidpointRounding.AwayFromZero),
                Tax2 = taxCode == 'S' ? Math.Round(subTotal * 0.09975m, 2, MidpointRounding.AwayFromZero) : 0,
            };
        }

        /// <summary>A sale of the lines, paid by the method, with its taxes and total.</summary>
        private static Transaction Sale(int idStore, DateTime date, string employee, PaymentMethod method, params TransactionLine[] lines)
        {
            // Both taxes are summed from the lines. Total adds the transaction's SubTotalItem to
            // them, and the whole total is put on the one payment method.
            var sale = new Transaction { Type = TransactionType.Sales, IdStore = idStore, DateCreated = date, Employee = employee, Lines = lines.ToList() };
            sale.Tax1 = lines.Sum(l => l.Tax1);
            sale.Tax2 = lines.Sum(l => l.Tax2);
            sale.Total = sale.SubTotalItem + sale.Tax1 + sale.Tax2;
            sale.Payment = new Payments();
            sale.Payment.Amounts[method] = sale.Total;
            return sale;
        }

        /// <summary>Saves the sale with its lines as the point of sale does (its rows only: no stock moves).</summary>
        internal static int Save(Transaction t)
        {
            // Inserts the order and reads its new id with SCOPE_IDENTITY in the same batch. A
            // customer id of 0 is stored as NULL, idPos is 0, and the data column holds the
            // transaction as UTF-8 JSON.
            t.Id = Convert.ToInt32(Site.Scalar("insert into [Order] (type, IdCustomer, idStore, idPos, DateCreated, data) values (@type, @c, @s, 0, @d, @data); select SCOPE_IDENTITY()",
                new SqlParameter("@type", (int)t.Type), new SqlParameter("@c", t.IdCustomer == 0 ? (object)DBNull.Value : t.IdCustomer), new SqlParameter("@s", t.IdStore),
                new SqlParameter("@d", t.DateCreated), new SqlParameter("@data", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(t)))));
            // Each line is inserted under the new order id, so t.Id must be set before this loop
            // runs.
            foreach (var l in t.Lines)
            {
                Site.Scalar("insert into OrderLine (idOrder, idProduct, Qty, UnitPrice, SubTotal, tax1, tax2, Cost, data) values (@o, @p, @q, @u, @s, @t1, @t2, @cost, @data)",
                    new SqlParameter("@o", t.Id), new SqlParameter("@p", l.IdProduct), new SqlParameter("@q", l.Qty), new SqlParameter("@u", l.UnitPrice), new SqlParameter("@s", l.SubTotal),
                    new SqlParameter("@t1", l.Tax1), new SqlParameter("@t2", l.Tax2), new SqlParameter("@cost", (object)l.Cost ?? DBNull.Value),
                    new SqlParameter("@data", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(l))));
            }
            return t.Id;
        }

        internal static string Html(HttpClient client, string path)
        {
            // Blocks on the async call; any status other than 200 fails the test.
            var response = client.GetAsync(path).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The amount an HTML cell shows (0 for a blank one), whatever the culture writes around it.</summary>
        private static decimal Amount(string cell)
        {
            // Keeps the cell text before its first span or br, strips the remaining tags, and
            // decodes the entities.
            var text = HttpUtility.HtmlDecode(Regex.Replace(cell.Split(new[] { "<span", "<br" }, StringSplitOptions.None)[0], "<[^>]*>", ""));
            // Only the digits are kept and read as cents, so the cell must show two decimals. For
            // example, "(7,25 $)" gives 725, then 7.25, negated to -7.25 by the parenthesis. A
            // minus sign also negates, and a cell with no digit gives 0.
            var digits = Regex.Replace(text, "[^0-9]", "");
            return digits.Length == 0 ? 0 : decimal.Parse(digits) / 100 * (text.Contains("(") || text.Contains("-") ? -1 : 1);
        }

        /// <summary>The cells of the row (its id, a pattern) of the report's section, by the column's store name.</summary>
        private static Dictionary<string, decimal> Row(string html, string section, string rowId)
        {
            // Everything after the section's h3 is searched, so the first header and the first row
            // with that id after it are the ones used.
            var at = html.IndexOf("<h3 id=" + section + ">", StringComparison.Ordinal);
            Assert.True(at >= 0, "section " + section);
            var header = Regex.Match(html.Substring(at), "<thead><tr>(.*?)</tr></thead>").Groups[1].Value;
            // The column titles after the first header cell are decoded store names or Total. A
            // duplicate title would make ToDictionary throw.
            var columns = Regex.Matches(header, "<td>(.*?)</td>").Cast<Match>().Skip(1).Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).ToList();
            // rowId is inserted into a regex, so callers may pass a pattern such as F\w*taxefdral.
            var row = Regex.Match(html.Substring(at), "<tr id='" + rowId + "' [^>]*>(.*?)</tr>", RegexOptions.Singleline);
            Assert.True(row.Success, "row " + rowId);
            var cells = Regex.Matches(row.Groups[1].Value, "<td>(.*?)</td>", RegexOptions.Singleline).Cast<Match>().Select(m => Amount(m.Groups[1].Value)).ToList();
            // Cells pair with columns by position, and a column with no matching cell reads 0.
            return columns.Select((c, i) => new { c, v = i < cells.Count ? cells[i] : 0 }).ToDictionary(x => x.c, x => x.v);
        }

        [Fact]
        public void PeriodReportShowsEachStoreAndTheTotalWithItsNavigation()
        {
            // Two stores, two sales of the same card game and a petty cash entry, all on Day.
            var north = NewStore("Nord");
            var south = NewStore("Sud");
            var games = NewCategory("Jeux", 1);
            var cards = NewProduct("Cartes", 10, 4, 'S', games, 0, new Dictionary<int, object> { [north] = new { Qty = 5 } });
            Save(Sale(north, Day.AddHours(10), "Julie", PaymentMethod.Cash, Line(cards, 2, 10, 'S', 4)));
            Save(Sale(south, Day.AddHours(11), "Marc", PaymentMethod.Debit, Line(cards, 1, 10, 'S', 4)));
            Save(new Transaction { Type = TransactionType.PettyCash, IdStore = north, DateCreated = Day.AddHours(12), Notes = "Timbres " + _tag, Total = -7.25m });
            var client = Site.SignedIn(Permission.ReportSales | Permission.ShowSalesReportCost | Permission.AccessToOldReports);

            var html = Html(client, $"/admin/ReportPage.aspx?date={Day:yyyy-MM-dd}&Recompute=true");

            var net = Row(html, "Sommaire", "VenteNet");
            // North sold 2 × 10 = 20 and South 1 × 10 = 10. The total is only bounded below, since
            // other stores may also have sales that day.
            Assert.Equal(20m, net["Nord " + _tag]);
            Assert.Equal(10m, net["Sud " + _tag]);
            Assert.True(net["Total"] >= 30m);
            // North's cost is 2 × 4 = 8.
            Assert.Equal(8m, Row(html, "Co_t_et_profit", "Cottotal")["Nord " + _tag]);
            // North holds 5 at a cost of 4, so its inventory value is 20.
            Assert.Equal(20m, Row(Html(client, $"/admin/ReportPage.aspx?date={Day:yyyy-MM-dd}&CountInventory=true"), "Statistique", "ValeurInventaire")["Nord " + _tag]);
            Assert.Contains("Timbres " + _tag, html);
            Assert.Equal(-7.25m, Row(html, "Transaction_s__petite_caisse", "Total")["Nord " + _tag]);
            Assert.Contains("Jeux " + _tag, html);
            Assert.Contains("Julie", html);
            // The page must link to the previous day and the next day.
            Assert.Contains($"date={Day.AddDays(-1):yyyy-MM-dd}", html);
            Assert.Contains($"date={Day.AddDays(1):yyyy-MM-dd}", html);
            // Exactly one stored report row must exist for that day with type, scope and group 0.
            Assert.Equal(1, Site.Count("select count(*) from Reports where DateStart = @d and Type = 0 and Scope = 0 and IdGroup = 0", new SqlParameter("@d", Day)));
        }

        private static JArray Json(HttpClient client, string path) => JArray.Parse(Html(client, path));

        /// <summary>
        /// Matches on the text of the value, so an int id compares equal to a JSON number. Single
        /// fails when there is no match or more than one.
        /// </summary>
        private static JObject Find(JArray rows, string key, object value) => rows.Cast<JObject>().Single(r => r[key].ToString() == value.ToString());

        [Fact]
        public void SalesByBrandGivesTheStockSalesAndReceiptsOfTheBrandAndItsSupplier()
        {
            var store = NewStore("Marques");
            // The brand names the supplier as its distributor, so the summary gives the same
            // figures under both ids.
            var supplier = NewCategory("Fournisseur", 0, WebSite.CategoryType.Supplier);
            var brand = Site.Insert("category", JsonConvert.SerializeObject(new { TitleFr = "Marque " + _tag, Type = WebSite.CategoryType.Brand, IdDistributors = new[] { supplier } }));
            // Sold by the gram, so its title is shown with " g" appended.
            var product = NewProduct("Toupie", 10, 4, 'S', 0, brand, new Dictionary<int, object> { [store] = new { Qty = 6 } }, BulkUnit.Gram);
            Save(Sale(store, Day.AddHours(10), "Julie", PaymentMethod.Cash, Line(product, 2, 10, 'S', 4)));
            // A transfer in of 5, dated before the sale, counts as received quantity.
            Save(new Transaction { Type = TransactionType.TransfertIn, IdStore = store, DateCreated = Day.AddHours(9), Lines = { Line(product, 5, 0) } });
            var client = Site.SignedIn(Permission.ReportSalesByCategory);

            Assert.Contains("/Api/SalesByBrand", Html(client, $"/admin/SalesByBrandDetailed.aspx?idBrand={brand}&from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}"));
            var row = (JObject)Json(client, $"/Api/SalesByBrand?idBrand={brand}&store={store}&from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}").Single();
            Assert.Equal("Toupie " + _tag + " g", (string)row["Title"]);
            // Stock 6 at cost 4 gives 24. Sold: 2 at 10 gives 20, with Tax1 1, Tax2 2 (1.995
            // rounded) and cost 2 × 4 = 8. Received: 5.
            Assert.Equal(new[] { 6m, 24m, 2m, 20m, 1m, 2m, 8m, 5m },
                new[] { "Inventory", "InventoryValue", "QtySold", "AmtSold", "Tax1", "Tax2", "Cost", "QtyReceived" }.Select(k => (decimal)row[k]));

            var summaryPage = Html(client, $"/admin/SalesByBrandSummary.aspx?from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}");
            Assert.Contains("/Api/SalesByBrandSummary", summaryPage);
            Assert.Contains($"du {Day:yyyy-MM-dd} au {Day:yyyy-MM-dd}", summaryPage); // a report of one day is headed by that day
            var rows = Json(client, $"/Api/SalesByBrandSummary?store={store}&from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}");
            foreach (var id in new[] { brand, supplier })
            {
                var summary = Find(rows, "Id", id);
                Assert.Equal(new[] { 6m, 2m, 8m, 20m, 5m },
                    new[] { "InventoryQty", "SoldQty", "SoldCost", "SoldPrice", "RestockQty" }.Select(k => (decimal)summary[k]));
            }
        }

        [Fact]
        public void SalesByCategoryGivesTheProductsAndTheRootCategoriesWithTheirSubCategories()
        {
            var store = NewStore("Catégories");
            var toys = NewCategory("Jouets", 1);
            // Balles is a subcategory of Jouets. Asking for Jouets must still return the ball, and
            // the product without a category must not appear.
            var balls = NewCategory("Balles", toys);
            var ball = NewProduct("Balle", 5, 2, 'S', balls, 0, new Dictionary<int, object> { [store] = new { Qty = 3 } });
            var other = NewProduct("Autre", 5, 2, 'S');
            Save(Sale(store, Day.AddHours(10), "Julie", PaymentMethod.Cash, Line(ball, 4, 5, 'S', 2), Line(other, 1, 5, 'S', 2)));
            Save(new Transaction { Type = TransactionType.TransfertIn, IdStore = store, DateCreated = Day.AddHours(9), Lines = { Line(ball, 7, 0) } });
            var client = Site.SignedIn(Permission.ReportSalesByCategory | Permission.ReportSales);

            Assert.Contains("_customFields", Html(client, $"/admin/SalesByCategoryDetailed.aspx?idCats={toys}"));
            var row = (JObject)Json(client, $"/Api/SalesByCategory?idCats={toys}&store={store}&from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}").Single();
            Assert.Equal("Balle " + _tag, (string)row["Title"]);
            // 3 in stock at cost 2 gives 6. Sold: 4 at 5 gives 20 and a cost of 8. Received: 7,
            // from the transfer. The other product's line in the same sale is left out.
            Assert.Equal(new[] { 3m, 6m, 4m, 20m, 8m, 7m },
                new[] { "Inventory", "InventoryValue", "QtySold", "AmtSold", "Cost", "QtyReceived" }.Select(k => (decimal)row[k]));

            Assert.Contains("/Api/SalesByCategorySummary", Html(client, "/admin/SalesByCategorySummary.aspx"));
            var summary = Find(Json(client, $"/Api/SalesByCategorySummary?store={store}&from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}"), "Id", toys);
            // The root category's summary row carries its subcategory's figures.
            Assert.Equal(new[] { 3m, 4m, 8m, 20m, 7m }, new[] { "InventoryQty", "SoldQty", "SoldCost", "SoldPrice", "RestockQty" }.Select(k => (decimal)summary[k]));
        }

        /// <summary>Posts the page back as its list does when the user picks the value.</summary>
        private static HttpResponseMessage PostBack(HttpClient client, string path, string listId, string value)
        {
            // Hidden inputs are read with a regex that expects the attributes in the order name,
            // id, value, and they are copied as the form to post.
            var html = client.GetStringAsync(path).Result;
            var fields = Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => HttpUtility.HtmlDecode(m.Groups[2].Value));
            // The select is the one whose name ends with listId, since the form may prefix it.
            // Setting __EVENTTARGET to that name makes the post look like a change of that list.
            // The response is returned as is, and the caller reads its Location header.
            var name = Regex.Match(html, "<select name=\"([^\"]*" + listId + ")\"").Groups[1].Value;
            fields["__EVENTTARGET"] = name;
            fields[name] = value;
            return client.PostAsync(path, new FormUrlEncodedContent(fields)).Result;
        }

        [Fact]
        public void ReportTotalsAndTaxesAddUpTheSalesWithTheirReturnsGiftCardsAndScope()
        {
            // Five sales on one day: 2 taxed items, 1 book with federal tax only, a return of 1
            // taxed item, a web sale of 1, and a 25 gift card.
            var store = NewStore("Totaux");
            var taxed = NewProduct("Taxé", 10, 4, 'S');
            var federal = NewProduct("Livre", 20, 8, 'F');
            var gift = Site.Insert("products", JsonConvert.SerializeObject(new { Code = "CertificatCadeau", TitleFr = "Carte cadeau " + _tag, TaxCode = "Z" }));
            Save(Sale(store, Day.AddHours(9), "Julie", PaymentMethod.Cash, Line(taxed, 2, 10, 'S', 4)));
            Save(Sale(store, Day.AddHours(10), "Julie", PaymentMethod.Debit, Line(federal, 1, 20, 'F', 8)));
            Save(Sale(store, Day.AddHours(11), "Julie", PaymentMethod.Cash, Line(taxed, -1, 10, 'S', 4)));
            var web = Sale(store, Day.AddHours(12), null, PaymentMethod.Cash, Line(taxed, 1, 10, 'S', 4));
            web.IsWeb = true;
            Save(web);
            Save(Sale(store, Day.AddHours(13), "Marc", PaymentMethod.Cash, Line(gift, 1, 25, 'Z')));
            var client = Site.SignedIn(Permission.ReportSales | Permission.AccessToOldReports);
            var column = "Totaux " + _tag;

            var html = Html(client, $"/admin/ReportPage.aspx?date={Day:yyyy-MM-dd}&Recompute=true");
            // Before discount, 20 + 20 + 10 = 50 counts the positive product lines but not the
            // gift card. The return gives -10, so the net is 40.
            Assert.Equal(50m, Row(html, "Sommaire", "Venteavantrabais")[column]);
            Assert.Equal(-10m, Row(html, "Sommaire", "Remboursement")[column]);
            Assert.Equal(40m, Row(html, "Sommaire", "VenteNet")[column]);
            Assert.Equal(25m, Row(html, "Sommaire", "Cartescadeauxmises")[column]);
            // TPS: 1 + 1 − 0.5 + 0.5 = 2. TVQ: 2 − 1 + 1 = 2, since the book has none. Total: 40 +
            // 25 + 2 + 2 = 69.
            Assert.Equal(2m, Row(html, "Sommaire", "TPS")[column]);
            Assert.Equal(2m, Row(html, "Sommaire", "TVQ")[column]);
            Assert.Equal(69m, Row(html, "Sommaire", "Total")[column]);
            Assert.Equal(20m, Row(html, "Taxes_par_type_de_produit_taxable", "F\\w*soustotalvendu")[column]);
            Assert.Equal(1m, Row(html, "Taxes_par_type_de_produit_taxable", "F\\w*taxefdral")[column]);
            Assert.Equal(2m, Row(html, "Taxes_par_type_de_produit_taxable", "S\\w*taxeprovincial")[column]);
            // Cash: 23 − 11.5 + 11.5 + 25 = 48. Debit: the book's 20 + 1 = 21.
            Assert.Equal(48m, Row(html, "Mode_de_paiement", "Comptant")[column]);
            Assert.Equal(21m, Row(html, "Mode_de_paiement", "Dbit")[column]);

            // scope=2 keeps only the web sale (10); scope=1 keeps the others (20 + 20 − 10 = 30).
            Assert.Equal(10m, Row(Html(client, $"/admin/ReportPage.aspx?date={Day:yyyy-MM-dd}&scope=2&Recompute=true"), "Sommaire", "VenteNet")[column]);
            Assert.Equal(30m, Row(Html(client, $"/admin/ReportPage.aspx?date={Day:yyyy-MM-dd}&scope=1&Recompute=true"), "Sommaire", "VenteNet")[column]);
        }

        [Fact]
        public void WeekStartsOnTheDayChosenOnTheReport()
        {
            var client = Site.SignedIn(Permission.ReportSales);
            // DayOfWeek counts Sunday as 0, so (day + 7 − 3) % 7 is the number of days since the
            // last Wednesday. On a Friday (5) it is 2, so the date is 16 days back: a Wednesday at
            // least two weeks ago.
            var wednesday = DateTime.Today.AddDays(-14 - ((int)DateTime.Today.DayOfWeek + 7 - 3) % 7);
            // The previous value, or 0 when the setting is absent; it is restored in finally.
            var before = Site.Scalar("select [value] from settings where [key] = '_ReportStartOfWeek'") as string ?? "0";
            try
            {
                var moved = PostBack(client, $"/admin/ReportPage.aspx?type=Week&date={wednesday:yyyy-MM-dd}", "lstStartOfWeek", "1");
                // With weeks starting on day 1 (Monday), that Wednesday's week starts two days
                // earlier, and the post redirects there.
                Assert.Contains($"date={wednesday.AddDays(-2):yyyy-MM-dd}", moved.Headers.Location.ToString());
                Assert.Equal("1", Site.Scalar("select [value] from settings where [key] = '_ReportStartOfWeek'"));
                var html = Html(client, $"/admin/ReportPage.aspx?type=Week&date={wednesday:yyyy-MM-dd}");
                // The previous week starts 9 days before and the next week 5 days after.
                Assert.Contains($"date={wednesday.AddDays(-9):yyyy-MM-dd}", html);
                Assert.Contains($"date={wednesday.AddDays(5):yyyy-MM-dd}", html);

                PostBack(client, $"/admin/ReportPage.aspx?type=Week&date={wednesday:yyyy-MM-dd}", "lstStartOfWeek", "0");
                // With 0 (Sunday), the week starts 3 days earlier, and the next week starts 7 days
                // after that.
                Assert.Contains($"date={wednesday.AddDays(-3 + 7):yyyy-MM-dd}", Html(client, $"/admin/ReportPage.aspx?type=Week&date={wednesday:yyyy-MM-dd}"));
            }
            finally
            {
                PostBack(client, $"/admin/ReportPage.aspx?type=Week&date={wednesday:yyyy-MM-dd}", "lstStartOfWeek", before);
            }
        }

        [Fact]
        public void AnEmployeeOfOneStoreSeesOnlyItsRows()
        {
            var mine = NewStore("Mien");
            var other = NewStore("Autre");
            var category = NewCategory("Accès", 1);
            var product = NewProduct("Dé", 3, 1, 'S', category);
            var sold = Save(Sale(mine, Day.AddHours(10), "Julie", PaymentMethod.Cash, Line(product, 1, 3, 'S', 1)));
            var soldElsewhere = Save(Sale(other, Day.AddHours(10), "Marc", PaymentMethod.Cash, Line(product, 2, 3, 'S', 1)));
            // The client is tied to the one store, mine.
            var client = Site.SignedIn(Permission.ReportSales | Permission.ReportSalesByCategory | Permission.AccessToOldReports, mine);

            var net = Row(Html(client, $"/admin/ReportPage.aspx?date={Day:yyyy-MM-dd}&Recompute=true"), "Sommaire", "VenteNet");
            // Only that store's column is shown, with its 1 × 3 = 3, and there is no Total column.
            Assert.Equal(3m, net["Mien " + _tag]);
            Assert.DoesNotContain("Autre " + _tag, net.Keys);
            Assert.DoesNotContain("Total", net.Keys);
            Assert.Contains("Ventes par marques", Html(Site.SignedIn(Permission.ReportSales | Permission.AccessToOldReports, int.MaxValue), $"/admin/ReportPage.aspx?date={Day:yyyy-MM-dd}")); // an employee of no store

            var range = $"&from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}";
            Assert.Equal(1m, (decimal)Json(client, $"/Api/SalesByCategory?idCats={category}&store={mine}{range}").Single()["QtySold"]);
            // For this employee, both another store's rows and the query with no store come back
            // empty.
            Assert.Empty(Json(client, $"/Api/SalesByCategory?idCats={category}&store={other}{range}"));
            Assert.Empty(Json(client, $"/Api/SalesByCategory?idCats={category}{range}"));

            // The first field of each row is the sale id.
            var ids = JObject.Parse(Html(client, "/admin/ajax/SalesList.axd?" + range))["aaData"].Select(r => (int)r[0]).ToList();
            Assert.Contains(sold, ids);
            Assert.DoesNotContain(soldElsewhere, ids);
        }

        [Fact]
        public void SalesByPromotionsTotalsEachCodeAndDownloadsTheSameRows()
        {
            var store = NewStore("Promos");
            var product = NewProduct("Casse-tête", 10, 3);
            var code = "PROMO-" + _tag;
            // A line of qty at 9 instead of 10, with a discount of 1 per unit under the promotion
            // code.
            TransactionLine Promo(decimal qty) { var l = Line(product, qty, 9, 'S', 3); l.Discount = qty; l.PromotionalCodeUsed = code; return l; }
            Save(Sale(store, Day.AddHours(10), "Julie", PaymentMethod.Cash, Promo(2), Line(product, 1, 10, 'S', 3)));
            Save(Sale(store, Day.AddHours(11), "Julie", PaymentMethod.Cash, Promo(1)));
            var client = Site.SignedIn(Permission.SALES_BY_PROMOTION);
            var query = $"?from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}&idStore={store}";

            var html = Html(client, "/admin/SalesByPromotions.aspx" + query);
            // The array is taken up to the first "];" that is followed by var, a comment or a line
            // end.
            var row = (JObject)JArray.Parse(Regex.Match(html, "var _promotions = (\\[.*?\\]);(?=var |//|\\r|\\n)").Groups[1].Value).Single();
            Assert.Equal(code, (string)row["PromotionName"]);
            // Two sales with 3 promoted items. Direct sales: 18 + 9 = 27. Rebate: 2 + 1 = 3. Cost:
            // 3 × 3 = 9. Indirect sales: 27 plus the full-price line of 10 = 37. Rebate
            // percentage: 3 / (27 + 3) = 0.1.
            Assert.Equal(new[] { 2m, 3m, 27m, 3m, 9m, 37m, 0.1m },
                new[] { "NbSales", "NbItems", "DirectSales", "RebateGiven", "Cost", "IndirectSales", "RebatePercentage" }.Select(k => (decimal)row[k]));

            var download = HttpUtility.HtmlDecode(Regex.Match(html, "lnkDownload\" href=\"([^\"]*)\"").Groups[1].Value);
            var file = client.GetAsync(download).Result;
            Assert.Equal("text/csv", file.Content.Headers.ContentType.MediaType);
            // The CSV is separated by semicolons, with the rebate percentage before the cost.
            var line = $"\"{code}\";2;3;27;3;0.1;9;";
            Assert.Contains(line, file.Content.ReadAsStringAsync().Result);
            // The row's own Url returns the same line as the download, while promohash=1 returns a
            // file without this code.
            Assert.Contains(line, client.GetStringAsync((string)row["Url"]).Result);
            Assert.DoesNotContain(code, client.GetStringAsync(download + "&promohash=1").Result);
        }

        [Fact]
        public void SalesListGivesTheSalesAndReservationsAndSalesDetailsTheirLines()
        {
            var store = NewStore("Liste");
            var product = NewProduct("Bille", 2, 1);
            var customer = Site.Insert("customer", JsonConvert.SerializeObject(new { FirstName = "Léa", LastName = "Liste" + _tag }));
            // 3 at 2 gives 6, with Tax1 0.30 and Tax2 0.5985 rounded to 0.60, so the total is
            // 6.90.
            var sale = Sale(store, Day.AddHours(10), "Julie", PaymentMethod.Cash, Line(product, 3, 2, 'S', 1));
            sale.IdCustomer = customer;
            var id = Save(sale);
            var reservation = Site.Insert("InternetOrder", JsonConvert.SerializeObject(new { Status = InternetOrderStatus.New, IdStore = store, IdCustomer = customer, SourceWeb = true, Lines = new[] { new { IdProduct = product, Qty = 1, UnitPrice = 2 } } }));
            // Status and customer are set directly in the table after the insert.
            Site.Scalar("update InternetOrder set Status = 1, IdCustomer = @c where id = @id", new SqlParameter("@c", customer), new SqlParameter("@id", reservation));
            var client = Site.SignedIn(Permission.SALES);

            Assert.Contains("/admin/ajax/SalesList.axd", Html(client, "/admin/SalesList.aspx"));
            var rows = JObject.Parse(Html(client, $"/admin/ajax/SalesList.axd?from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}"))["aaData"];
            var row = rows.Single(r => (int)r[0] == id);
            Assert.Equal(6.9m, (decimal)row[1]);
            Assert.Equal("Léa Liste" + _tag, (string)row[2]);
            Assert.Equal("Liste " + _tag, (string)row[9]);
            Assert.Contains("Comptant", (string)row[10]);
            // Reservations appear with 0 as the sale id and their own id in column 11.
            Assert.Contains(rows, r => (int)r[0] == 0 && (int)r[11] == reservation);
            // Filtered by customer, the reservation rows (id 0) are dropped, and a single sale
            // must remain.
            var ofCustomer = JObject.Parse(Html(client, $"/admin/ajax/SalesList.axd?idCustomer={customer}"))["aaData"].Where(r => (int)r[0] != 0).ToList();
            Assert.Equal(id, (int)ofCustomer.Single()[0]);

            Assert.Contains("\"/Admin/SalesDetails\"", Html(client, "/admin/SalesDetails.aspx"));
            var line = JObject.Parse(Html(client, $"/Admin/SalesDetails?from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}"))["aaData"].Single(r => (int)r[0] == id);
            // Store, customer, employee, product, quantity 3 and amount 6 of the sale's one line.
            Assert.Equal(new object[] { "Liste " + _tag, "Léa Liste" + _tag, "Julie", "Bille " + _tag, 3m, 6m }, new object[] { (string)line[2], (string)line[3], (string)line[4], (string)line[6], (decimal)line[7], (decimal)line[10] });
        }

        [Fact]
        public void ChosenProductsAreSavedThenGiveTheirSalesPerStore()
        {
            var north = NewStore("Nord");
            var south = NewStore("Sud");
            var product = NewProduct("Choisi", 10, 4);
            var code = (string)Site.Scalar("select code from products where id = @id", new SqlParameter("@id", product));
            Save(Sale(north, Day.AddHours(10), "Julie", PaymentMethod.Cash, Line(product, 2, 10)));
            Save(Sale(south, Day.AddHours(11), "Marc", PaymentMethod.Cash, Line(product, 1, 10)));
            var client = Site.SignedIn(Permission.ReportSales);
            // The previous list of codes, or empty, posted back in finally.
            var before = Site.Scalar("select [value] from settings where [key] = '_ReportProducts'") as string ?? "";
            try
            {
                // One code per line, with an empty first line and an unknown code. Only the known
                // code must come back.
                WebForm.Post(client, "/admin/ReportProductsSales.aspx", new Dictionary<string, string> { ["txtCodes"] = "\r\n" + code + "\r\ninconnu-" + _tag }, "cmdSave");
                Assert.Contains(code, (string)Site.Scalar("select [value] from settings where [key] = '_ReportProducts'"));

                var headers = Regex.Matches(Html(client, "/admin/ReportProductsSales.aspx"), "<th>(.*?)</th>").Cast<Match>().Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).ToList();
                var row = JObject.Parse(Html(client, $"/admin/AjaxProductsSales.ashx?from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}"))["aaData"].Single();
                Assert.Equal(code, (string)row[0]);
                // Columns are found by their header text: North sold 2 for 20, South 1, and the
                // total is 3 for 30.
                Assert.Equal(2m, (decimal)row[headers.IndexOf("Qté Nord " + _tag)]);
                Assert.Equal(20m, (decimal)row[headers.IndexOf("Vente Nord " + _tag)]);
                Assert.Equal(1m, (decimal)row[headers.IndexOf("Qté Sud " + _tag)]);
                Assert.Equal(3m, (decimal)row[headers.IndexOf("Qté Total")]);
                Assert.Equal(30m, (decimal)row[headers.IndexOf("Vente Total")]);
            }
            finally
            {
                WebForm.Post(client, "/admin/ReportProductsSales.aspx", new Dictionary<string, string> { ["txtCodes"] = before }, "cmdSave");
            }
        }

        /// <summary>The rows of a chart the page writes as a javascript array, the header first.</summary>
        private static List<string[]> Chart(string html, string name) =>
            Regex.Matches(Regex.Match(html, "drawTable\\('" + name + "', \\[(.*?)\\]\\);").Groups[1].Value, "\\[(.*?)\\]").Cast<Match>()
                .Select(m => m.Groups[1].Value.Split(',').Select(v => v.Trim().Trim('\'')).ToArray()).ToList();

        [Fact]
        public void SalesChartsShowTheNetSalesPerPeriodPerHalfHourAndPerAttributeValue()
        {
            var store = NewStore("Graphiques");
            // Five days ago, a different day from Day.
            var day = DateTime.Today.AddDays(-5);
            var colour = Site.Insert("attributs", JsonConvert.SerializeObject(new { NameFr = "Couleur " + _tag, Values = new[] { new { Id = 1, TitleFr = "Rouge" }, new { Id = 2, TitleFr = "Bleu" } } }));
            var red = Site.Insert("products", JsonConvert.SerializeObject(new { Code = "R" + _tag, TitleFr = "Chandail " + _tag, Price = 10, IdCategoryDefault = NewCategory("Chandails", 1), AttributeValues = new Dictionary<int, int[]> { [colour] = new[] { 1 } }, Inventories = new Dictionary<int, object> { [store] = new { Qty = 4 } } }));
            // Sales at 10:05 and 10:25 fall in the same half hour.
            Save(Sale(store, day.AddHours(10).AddMinutes(5), "Julie", PaymentMethod.Cash, Line(red, 2, 10)));
            Save(Sale(store, day.AddHours(10).AddMinutes(25), "Julie", PaymentMethod.Cash, Line(red, 1, 10)));
            var client = Site.SignedIn(Permission.ReportSales | Permission.BackOffice | Permission.REPORT_BY_ATTRIB);
            // Computes and saves the day's report before the statistics page is read.
            Html(client, $"/admin/ReportPage.aspx?date={day:yyyy-MM-dd}&Recompute=true&Save=true");

            var html = Html(client, "/admin/SalesStats.aspx");
            foreach (var name in new[] { "chartDay", "chartWeek", "chartMonth", "chartYear" })
            {
                var rows = Chart(html, name);
                var column = Array.IndexOf(rows[0], "Graphiques " + _tag);
                Assert.True(column > 0, name);
                // Exactly one period has a non-zero amount in this store's column, whichever
                // decimal separator the culture uses, and that amount is 20 + 10 = 30.
                Assert.Single(rows.Skip(1), r => r[column] != "0.00" && r[column] != "0,00");
                Assert.Contains(rows.Skip(1), r => decimal.Parse(r[column].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) == 30m);
            }

            var byTime = Html(client, $"/admin/ReportByTime.aspx?from={day.AddDays(-6):yyyy-MM-dd}&to={day:yyyy-MM-dd}&store={store}");
            Assert.Contains(new System.Globalization.CultureInfo("fr-CA").DateTimeFormat.GetDayName(day.DayOfWeek), byTime);
            // The 10:00 half hour has 2 sales, whose totals with taxes are 23 + 11.50 = 34.50.
            Assert.Matches("\\['10:00',2,34[.,]50\\]", byTime);

            var byAttribute = Html(client, $"/admin/ReportByAttrib.aspx?attrib1={colour}&from={day:yyyy-MM-dd}&to={day:yyyy-MM-dd}");
            // Red: 3 sold and 4 in stock. Blue was never sold and must not appear.
            Assert.Matches("\\['Rouge',3(\\.0*)?,4(\\.0*)?\\]", byAttribute);
            Assert.DoesNotContain("['Bleu'", byAttribute);
            Assert.Matches("\\['Rouge',3(\\.0*)?,4(\\.0*)?\\]", Html(client, $"/admin/ReportByAttrib.aspx?attrib1={colour}&from={day:yyyy-MM-dd}&to={day:yyyy-MM-dd}&group-by-category=true"));
        }

        [Fact]
        public void CashierClosesOfARangeAndTheCustomerAndNotSoldReportsBehindTheirChecks()
        {
            var mine = NewStore("Caisse");
            var other = NewStore("Ailleurs");
            // A cashier count is written straight into the table, with the store both in its
            // column and in the data.
            Site.Scalar("insert into CashierCounts (idStore, Date, data) values (@s, @d, @data)", new SqlParameter("@s", mine), new SqlParameter("@d", Day.AddHours(21)),
                new SqlParameter("@data", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new CashierCounts { IdStore = mine, Date = Day.AddHours(21), Unbalance = -1.25m, Depot = 200 }))));
            var product = NewProduct("Client", 10, 4);
            var client = Site.SignedIn(Permission.ReportSales | Permission.ReportProduct, mine);

            var counts = Regex.Match(Html(client, $"/admin/ReportCashierCounts.aspx?from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}"), "var _cashierCounts = (\\[.*?\\]);(?=var |//|\\r|\\n)").Groups[1].Value;
            var count = JArray.Parse(counts).Single(c => (int)c["IdStore"] == mine);
            Assert.Equal(-1.25m, (decimal)count["Unbalance"]);
            // The next day's range must not list it.
            Assert.DoesNotContain(JArray.Parse(Regex.Match(Html(client, $"/admin/ReportCashierCounts.aspx?from={Day.AddDays(1):yyyy-MM-dd}&to={Day.AddDays(1):yyyy-MM-dd}"), "var _cashierCounts = (\\[.*?\\]);").Groups[1].Value), c => (int)c["IdStore"] == mine);

            Assert.Contains($"var _filterProduct = \"Client {_tag}\";", Html(client, $"/admin/ReportCustomers.aspx?idProduct={product}"));
            // With ReportProduct alone, the customers report sends the user to the login page.
            Assert.StartsWith("/admin/Login.aspx", Site.SignedIn(Permission.ReportProduct).GetAsync("/admin/ReportCustomers.aspx").Result.Headers.Location.ToString());

            // Without idStore, the not-sold report redirects to the employee's own store; another
            // store's id gets a no-access message.
            Assert.Equal($"/admin/ReportProductNotSold.aspx?idStore={mine}", client.GetAsync("/admin/ReportProductNotSold.aspx").Result.Headers.Location.ToString());
            Assert.Contains("Vous n'avez pas accès au magasin Ailleurs " + _tag, HttpUtility.HtmlDecode(Html(client, $"/admin/ReportProductNotSold.aspx?idStore={other}")));
            Assert.Contains($"<option value=\"{mine}\">Caisse {_tag}</option>", Html(client, $"/admin/ReportProductNotSold.aspx?idStore={mine}"));
        }
    }
}
