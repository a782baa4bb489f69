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
        private readonly List<int> _stores = new List<int>();
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        private static readonly DateTime Day = DateTime.Today.AddDays(-3);

        /// <summary>An active store; the test disables it at its end, so that the other tests see the stores they expect.</summary>
        private int NewStore(string name)
        {
            var id = Site.Insert("stores", JsonConvert.SerializeObject(new Store { Name = name + " " + _tag, Enable = true }));
            _stores.Add(id);
            return id;
        }

        public void Dispose()
        {
            foreach (var id in _stores)
            {
                Site.Scalar("update stores set data = @d where id = @id", new SqlParameter("@id", id),
                    new SqlParameter("@d", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Store { Name = "fermé " + _tag }))));
            }
        }

        private HttpClient SignedIn(Permission permissions, params int[] idStores)
        {
            var password = "Secret-" + Guid.NewGuid().ToString("N");
            Site.Insert("Employees", JsonConvert.SerializeObject(new Employee
            {
                Username = "rapport-" + _tag, PasswordEncrypted = Employee.ComputeMd5WithSeed(password), Permissions = permissions,
                IdStores = idStores.Length == 0 ? null : new HashSet<int>(idStores),
            }));
            var client = Site.Client(new CookieContainer());
            var response = WebForm.Post(client, "/admin/Login.aspx?ReturnUrl=%2fadmin%2fDefault.aspx", new Dictionary<string, string> { ["txtPassword"] = password }, "cmdConnect");
            Assert.Equal("/admin/Default.aspx", response.Headers.Location?.ToString());
            return client;
        }

        private int NewCategory(string title, int idParent, WebSite.CategoryType type = WebSite.CategoryType.Category) =>
            Site.Insert("category", JsonConvert.SerializeObject(new { TitleFr = title + " " + _tag, IdParent = idParent, Type = type }));

        private int NewProduct(string title, decimal price, decimal cost, char taxCode = 'S', int idCategory = 0, int idBrand = 0, object inventories = null)
        {
            var code = "R" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var id = Site.Insert("products", JsonConvert.SerializeObject(new
            {
                Code = code, TitleFr = title + " " + _tag, Price = price, CostMaterial = cost, TaxCode = taxCode.ToString(),
                IdCategoryDefault = idCategory, IdCategories = idCategory == 0 ? new int[0] : new[] { idCategory }, IdCategoryBrand = idBrand, Inventories = inventories,
            }));
            Site.Scalar("update products set code = @c where id = @id", new SqlParameter("@c", code), new SqlParameter("@id", id));
            return id;
        }

        /// <summary>A line as the point of sale computes it: its amount, its taxes (TPS 5 %, TVQ 9.975 % for the code S, TPS alone for F, none for Z), its cost.</summary>
        private static TransactionLine Line(int idProduct, decimal qty, decimal price, char taxCode = 'S', decimal cost = 0)
        {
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
            var sale = new Transaction { Type = TransactionType.Sales, IdStore = idStore, DateCreated = date, Employee = employee, Lines = lines.ToList() };
            sale.Tax1 = lines.Sum(l => l.Tax1);
            sale.Tax2 = lines.Sum(l => l.Tax2);
            sale.Total = sale.SubTotalItem + sale.Tax1 + sale.Tax2;
            sale.Payment = new Payments();
            sale.Payment.Amounts[method] = sale.Total;
            return sale;
        }

        /// <summary>Saves the transaction as the point of sale does: its row of [Order] and its lines in OrderLine.</summary>
        private static int Save(Transaction t)
        {
            t.Id = Convert.ToInt32(Site.Scalar("insert into [Order] (type, IdCustomer, idStore, idPos, DateCreated, data) values (@type, @c, @s, 0, @d, @data); select SCOPE_IDENTITY()",
                new SqlParameter("@type", (int)t.Type), new SqlParameter("@c", t.IdCustomer == 0 ? (object)DBNull.Value : t.IdCustomer), new SqlParameter("@s", t.IdStore),
                new SqlParameter("@d", t.DateCreated), new SqlParameter("@data", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(t)))));
            foreach (var l in t.Lines)
            {
                Site.Scalar("insert into OrderLine (idOrder, idProduct, Qty, UnitPrice, SubTotal, tax1, tax2, Cost, data) values (@o, @p, @q, @u, @s, @t1, @t2, @cost, @data)",
                    new SqlParameter("@o", t.Id), new SqlParameter("@p", l.IdProduct), new SqlParameter("@q", l.Qty), new SqlParameter("@u", l.UnitPrice), new SqlParameter("@s", l.SubTotal),
                    new SqlParameter("@t1", l.Tax1), new SqlParameter("@t2", l.Tax2), new SqlParameter("@cost", (object)l.Cost ?? DBNull.Value),
                    new SqlParameter("@data", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(l))));
            }
            return t.Id;
        }

        private static string Html(HttpClient client, string path)
        {
            var response = client.GetAsync(path).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The amount an HTML cell shows (0 for a blank one), whatever the culture writes around it.</summary>
        private static decimal Amount(string cell)
        {
            var text = HttpUtility.HtmlDecode(Regex.Replace(cell.Split(new[] { "<span", "<br" }, StringSplitOptions.None)[0], "<[^>]*>", ""));
            var digits = Regex.Replace(text, "[^0-9]", "");
            return digits.Length == 0 ? 0 : decimal.Parse(digits) / 100 * (text.Contains("(") || text.Contains("-") ? -1 : 1);
        }

        /// <summary>The cells of the row (its id, a pattern) of the report's section, by the column's store name.</summary>
        private static Dictionary<string, decimal> Row(string html, string section, string rowId)
        {
            var at = html.IndexOf("<h3 id=" + section + ">", StringComparison.Ordinal);
            Assert.True(at >= 0, "section " + section);
            var header = Regex.Match(html.Substring(at), "<thead><tr>(.*?)</tr></thead>").Groups[1].Value;
            var columns = Regex.Matches(header, "<td>(.*?)</td>").Cast<Match>().Skip(1).Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).ToList();
            var row = Regex.Match(html.Substring(at), "<tr id='" + rowId + "' [^>]*>(.*?)</tr>", RegexOptions.Singleline);
            Assert.True(row.Success, "row " + rowId);
            var cells = Regex.Matches(row.Groups[1].Value, "<td>(.*?)</td>", RegexOptions.Singleline).Cast<Match>().Select(m => Amount(m.Groups[1].Value)).ToList();
            return columns.Select((c, i) => new { c, v = i < cells.Count ? cells[i] : 0 }).ToDictionary(x => x.c, x => x.v);
        }

        [Fact]
        public void PeriodReportShowsEachStoreAndTheTotalWithItsNavigation()
        {
            var north = NewStore("Nord");
            var south = NewStore("Sud");
            var games = NewCategory("Jeux", 1);
            var cards = NewProduct("Cartes", 10, 4, 'S', games);
            Save(Sale(north, Day.AddHours(10), "Julie", PaymentMethod.Cash, Line(cards, 2, 10, 'S', 4)));
            Save(Sale(south, Day.AddHours(11), "Marc", PaymentMethod.Debit, Line(cards, 1, 10, 'S', 4)));
            Save(new Transaction { Type = TransactionType.PettyCash, IdStore = north, DateCreated = Day.AddHours(12), Notes = "Timbres " + _tag, Total = -7.25m });
            var client = SignedIn(Permission.ReportSales | Permission.ShowSalesReportCost | Permission.AccessToOldReports);

            var html = Html(client, $"/admin/ReportPage.aspx?date={Day:yyyy-MM-dd}&Recompute=true");

            var net = Row(html, "Sommaire", "VenteNet");
            Assert.Equal(20m, net["Nord " + _tag]);
            Assert.Equal(10m, net["Sud " + _tag]);
            Assert.True(net["Total"] >= 30m);
            Assert.Equal(8m, Row(html, "Co_t_et_profit", "Cottotal")["Nord " + _tag]);
            Assert.Contains("Timbres " + _tag, html);
            Assert.Equal(-7.25m, Row(html, "Transaction_s__petite_caisse", "Total")["Nord " + _tag]);
            Assert.Contains("Jeux " + _tag, html);
            Assert.Contains("Julie", html);
            Assert.Contains($"date={Day.AddDays(-1):yyyy-MM-dd}", html);
            Assert.Contains($"date={Day.AddDays(1):yyyy-MM-dd}", html);
            Assert.Equal(1, Site.Count("select count(*) from Reports where DateStart = @d and Type = 0", new SqlParameter("@d", Day)));
        }

        private static JArray Json(HttpClient client, string path) => JArray.Parse(Html(client, path));

        private static JObject Find(JArray rows, string key, object value) => rows.Cast<JObject>().Single(r => r[key].ToString() == value.ToString());

        [Fact]
        public void SalesByBrandGivesTheStockSalesAndReceiptsOfTheBrandAndItsSupplier()
        {
            var store = NewStore("Marques");
            var supplier = NewCategory("Fournisseur", 0, WebSite.CategoryType.Supplier);
            var brand = Site.Insert("category", JsonConvert.SerializeObject(new { TitleFr = "Marque " + _tag, Type = WebSite.CategoryType.Brand, IdDistributors = new[] { supplier } }));
            var product = NewProduct("Toupie", 10, 4, 'S', 0, brand, new Dictionary<int, object> { [store] = new { Qty = 6 } });
            Save(Sale(store, Day.AddHours(10), "Julie", PaymentMethod.Cash, Line(product, 2, 10, 'S', 4)));
            Save(new Transaction { Type = TransactionType.TransfertIn, IdStore = store, DateCreated = Day.AddHours(9), Lines = { Line(product, 5, 0) } });
            var client = SignedIn(Permission.ReportSalesByCategory);

            Assert.Contains("/Api/SalesByBrand", Html(client, $"/admin/SalesByBrandDetailed.aspx?idBrand={brand}&from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}"));
            var row = (JObject)Json(client, $"/Api/SalesByBrand?idBrand={brand}&store={store}&from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}").Single();
            Assert.Equal("Toupie " + _tag, (string)row["Title"]);
            Assert.Equal(new[] { 6m, 24m, 2m, 20m, 1m, 2m, 8m, 5m },
                new[] { "Inventory", "InventoryValue", "QtySold", "AmtSold", "Tax1", "Tax2", "Cost", "QtyReceived" }.Select(k => (decimal)row[k]));

            Assert.Contains("/Api/SalesByBrandSummary", Html(client, "/admin/SalesByBrandSummary.aspx"));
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
            var balls = NewCategory("Balles", toys);
            var ball = NewProduct("Balle", 5, 2, 'S', balls, 0, new Dictionary<int, object> { [store] = new { Qty = 3 } });
            var other = NewProduct("Autre", 5, 2, 'S');
            Save(Sale(store, Day.AddHours(10), "Julie", PaymentMethod.Cash, Line(ball, 4, 5, 'S', 2), Line(other, 1, 5, 'S', 2)));
            Save(new Transaction { Type = TransactionType.TransfertIn, IdStore = store, DateCreated = Day.AddHours(9), Lines = { Line(ball, 7, 0) } });
            var client = SignedIn(Permission.ReportSalesByCategory | Permission.ReportSales);

            Assert.Contains("_customFields", Html(client, $"/admin/SalesByCategoryDetailed.aspx?idCats={toys}"));
            var row = (JObject)Json(client, $"/Api/SalesByCategory?idCats={toys}&store={store}&from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}").Single();
            Assert.Equal("Balle " + _tag, (string)row["Title"]);
            Assert.Equal(new[] { 3m, 6m, 4m, 20m, 8m, 7m },
                new[] { "Inventory", "InventoryValue", "QtySold", "AmtSold", "Cost", "QtyReceived" }.Select(k => (decimal)row[k]));

            Assert.Contains("/Api/SalesByCategorySummary", Html(client, "/admin/SalesByCategorySummary.aspx"));
            var summary = Find(Json(client, $"/Api/SalesByCategorySummary?store={store}&from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}"), "Id", toys);
            Assert.Equal(new[] { 3m, 4m, 8m, 20m, 7m }, new[] { "InventoryQty", "SoldQty", "SoldCost", "SoldPrice", "RestockQty" }.Select(k => (decimal)summary[k]));
        }

        /// <summary>Posts the page back as its list does when the user picks the value.</summary>
        private static HttpResponseMessage PostBack(HttpClient client, string path, string listId, string value)
        {
            var html = client.GetStringAsync(path).Result;
            var fields = Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => HttpUtility.HtmlDecode(m.Groups[2].Value));
            var name = Regex.Match(html, "<select name=\"([^\"]*" + listId + ")\"").Groups[1].Value;
            fields["__EVENTTARGET"] = name;
            fields[name] = value;
            return client.PostAsync(path, new FormUrlEncodedContent(fields)).Result;
        }

        [Fact]
        public void ReportTotalsAndTaxesAddUpTheSalesWithTheirReturnsGiftCardsAndScope()
        {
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
            var client = SignedIn(Permission.ReportSales | Permission.AccessToOldReports);
            var column = "Totaux " + _tag;

            var html = Html(client, $"/admin/ReportPage.aspx?date={Day:yyyy-MM-dd}&Recompute=true");
            Assert.Equal(50m, Row(html, "Sommaire", "Venteavantrabais")[column]);
            Assert.Equal(-10m, Row(html, "Sommaire", "Remboursement")[column]);
            Assert.Equal(40m, Row(html, "Sommaire", "VenteNet")[column]);
            Assert.Equal(25m, Row(html, "Sommaire", "Cartescadeauxmises")[column]);
            Assert.Equal(2m, Row(html, "Sommaire", "TPS")[column]);
            Assert.Equal(2m, Row(html, "Sommaire", "TVQ")[column]);
            Assert.Equal(69m, Row(html, "Sommaire", "Total")[column]);
            Assert.Equal(20m, Row(html, "Taxes_par_type_de_produit_taxable", "F\\w*soustotalvendu")[column]);
            Assert.Equal(1m, Row(html, "Taxes_par_type_de_produit_taxable", "F\\w*taxefdral")[column]);
            Assert.Equal(2m, Row(html, "Taxes_par_type_de_produit_taxable", "S\\w*taxeprovincial")[column]);
            Assert.Equal(48m, Row(html, "Mode_de_paiement", "Comptant")[column]);
            Assert.Equal(21m, Row(html, "Mode_de_paiement", "Dbit")[column]);

            Assert.Equal(10m, Row(Html(client, $"/admin/ReportPage.aspx?date={Day:yyyy-MM-dd}&scope=2&Recompute=true"), "Sommaire", "VenteNet")[column]);
            Assert.Equal(30m, Row(Html(client, $"/admin/ReportPage.aspx?date={Day:yyyy-MM-dd}&scope=1&Recompute=true"), "Sommaire", "VenteNet")[column]);
        }

        [Fact]
        public void WeekStartsOnTheDayChosenOnTheReport()
        {
            var client = SignedIn(Permission.ReportSales);
            var wednesday = DateTime.Today.AddDays(-14 - ((int)DateTime.Today.DayOfWeek + 7 - 3) % 7);
            var before = Site.Scalar("select [value] from settings where [key] = '_ReportStartOfWeek'") as string ?? "0";
            try
            {
                var moved = PostBack(client, $"/admin/ReportPage.aspx?type=Week&date={wednesday:yyyy-MM-dd}", "lstStartOfWeek", "1");
                Assert.Contains($"date={wednesday.AddDays(-2):yyyy-MM-dd}", moved.Headers.Location.ToString());
                Assert.Equal("1", Site.Scalar("select [value] from settings where [key] = '_ReportStartOfWeek'"));
                var html = Html(client, $"/admin/ReportPage.aspx?type=Week&date={wednesday:yyyy-MM-dd}");
                Assert.Contains($"date={wednesday.AddDays(-9):yyyy-MM-dd}", html);
                Assert.Contains($"date={wednesday.AddDays(5):yyyy-MM-dd}", html);

                PostBack(client, $"/admin/ReportPage.aspx?type=Week&date={wednesday:yyyy-MM-dd}", "lstStartOfWeek", "0");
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
            Save(Sale(mine, Day.AddHours(10), "Julie", PaymentMethod.Cash, Line(product, 1, 3, 'S', 1)));
            Save(Sale(other, Day.AddHours(10), "Marc", PaymentMethod.Cash, Line(product, 2, 3, 'S', 1)));
            var client = SignedIn(Permission.ReportSales | Permission.ReportSalesByCategory | Permission.AccessToOldReports, mine);

            var net = Row(Html(client, $"/admin/ReportPage.aspx?date={Day:yyyy-MM-dd}&Recompute=true"), "Sommaire", "VenteNet");
            Assert.Equal(3m, net["Mien " + _tag]);
            Assert.DoesNotContain("Autre " + _tag, net.Keys);
            Assert.DoesNotContain("Total", net.Keys);

            var range = $"&from={Day:yyyy-MM-dd}&to={Day:yyyy-MM-dd}";
            Assert.Equal(1m, (decimal)Json(client, $"/Api/SalesByCategory?idCats={category}&store={mine}{range}").Single()["QtySold"]);
            Assert.Empty(Json(client, $"/Api/SalesByCategory?idCats={category}&store={other}{range}"));
            Assert.Empty(Json(client, $"/Api/SalesByCategory?idCats={category}{range}"));
        }
    }
}
