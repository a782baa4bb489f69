using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;
using Oblelor;
using Pos.Shared;

namespace WebSite
{
    /// <summary>
    /// The sales report of a period (a day, a week, a month, a year or a range), per store,
    /// computed from the transactions of the period. The report of a period that has ended is
    /// saved (table Reports) and read back rather than computed again.
    /// </summary>
    public class Report
    {
        public DateTime DateStart { get; set; }
        /// <summary>The last day of the period.</summary>
        public DateTime DateEnd { get; set; }
        public ReportType Type { get; set; }
        public ReportScope Scope { get; set; }
        /// <summary>Only the sales to the customers of that group (0: all).</summary>
        public int IdGroup { get; set; }
        public DateTime DateComputed { get; set; }
        public Dictionary<int, ReportForOneStore> Stores { get; set; } = new Dictionary<int, ReportForOneStore>();

        /// <summary>Balances when the stock was counted: gift cards, security deposits, points that can be exchanged, credit notes owed to customers.</summary>
        public decimal GiftCards { get; set; }
        public decimal SecurityDeposit { get; set; }
        public decimal PointsValue { get; set; }
        public decimal CreditNotes { get; set; }

        private ReportForOneStore _allStores;
        private Report _comparaison;

        [JsonIgnore]
        public string TypeStr
        {
            get
            {
                switch (Type)
                {
                    case ReportType.Day: return "du jour";
                    case ReportType.Week: return "hebdomadaire";
                    case ReportType.Month: return "mensuel";
                    case ReportType.Year: return "annuel";
                    default: return "de période";
                }
            }
        }

        /// <summary>The period is not over: its figures may still change.</summary>
        [JsonIgnore]
        public bool IsLive => DateEnd >= DateTime.Today;

        [JsonIgnore]
        public int NbDays => (int)(DateEnd - DateStart).TotalDays + 1;

        /// <summary>The first day of the period before.</summary>
        [JsonIgnore]
        public DateTime PreviousStartingDate
        {
            get
            {
                switch (Type)
                {
                    case ReportType.Day: return DateStart.AddDays(-1);
                    case ReportType.Week: return DateStart.AddDays(-7);
                    case ReportType.Month: return DateStart.AddMonths(-1);
                    case ReportType.Year: return DateStart.AddYears(-1);
                    default: return DateStart.AddDays(-NbDays);
                }
            }
        }

        /// <summary>The report of the period before, of the same length, to compare with.</summary>
        [JsonIgnore]
        public Report ComparaisonData => _comparaison ?? (_comparaison = Type == ReportType.Range
            ? ComputeReport(PreviousStartingDate, DateStart.AddDays(-1), Type, Scope, IdGroup)
            : Get(PreviousStartingDate, Type, Scope, IdGroup));

        /// <summary>The store's figures; store 0: all the stores together.</summary>
        public ReportForOneStore GetReportForStore(int idStore) =>
            idStore == 0 ? GetReportForAllStores() : Stores.TryGetValue(idStore, out var report) ? report : new ReportForOneStore { IdStore = idStore };

        /// <summary>All the stores together.</summary>
        public ReportForOneStore GetReportForAllStores()
        {
            if (_allStores == null)
            {
                _allStores = new ReportForOneStore();
                foreach (var report in Stores.Values)
                {
                    _allStores.Add(report);
                }
            }
            return _allStores;
        }

        private ReportForOneStore GetOrAdd(int idStore)
        {
            if (!Stores.TryGetValue(idStore, out var report))
            {
                report = Stores[idStore] = new ReportForOneStore { IdStore = idStore };
            }
            return report;
        }

        /// <summary>The first day of the period of that type that holds the date (weeks start on the setting ReportStartOfWeek).</summary>
        public static DateTime CalculateReportStartDate(DateTime date, ReportType type)
        {
            date = date.Date;
            switch (type)
            {
                case ReportType.Week: return date.AddDays(-((7 + (int)date.DayOfWeek - Pos.Shared.Settings.Current.ReportStartOfWeek) % 7));
                case ReportType.Month: return new DateTime(date.Year, date.Month, 1);
                case ReportType.Year: return new DateTime(date.Year, 1, 1);
                default: return date;
            }
        }

        /// <summary>The report of the period of that type that starts on the day: the saved one of a period over, else computed (and saved when the period is over).</summary>
        public static Report Get(DateTime dateStart, ReportType type, ReportScope scope, int idGroup)
        {
            dateStart = CalculateReportStartDate(dateStart, type);
            var saved = Load(" where DateStart = @d and Type = @t and Scope = @s and IdGroup = @g", dateStart, type, scope, idGroup).LastOrDefault();
            if (saved != null && saved.DateComputed >= saved.DateEnd.AddDays(1))
            {
                return saved;
            }
            DateTime dateEnd;
            switch (type)
            {
                case ReportType.Week: dateEnd = dateStart.AddDays(6); break;
                case ReportType.Month: dateEnd = dateStart.AddMonths(1).AddDays(-1); break;
                case ReportType.Year: dateEnd = dateStart.AddYears(1).AddDays(-1); break;
                default: dateEnd = dateStart; break;
            }
            var report = ComputeReport(dateStart, dateEnd, type, scope, idGroup);
            if (!report.IsLive)
            {
                report.Save();
            }
            return report;
        }

        /// <summary>The report from the first day to the last one (its time of day left out), computed from the transactions.</summary>
        public static Report ComputeReport(DateTime dateStart, DateTime dateEnd, ReportType type = ReportType.Range, ReportScope scope = ReportScope.All, int idGroup = 0)
        {
            var report = new Report { DateStart = dateStart.Date, DateEnd = dateEnd.Date, Type = type, Scope = scope, IdGroup = idGroup };
            report.RecomputeTransactions();
            return report;
        }

        /// <summary>Computes the figures again from the transactions and cashier closes of the period; the stock when the period is not over.</summary>
        public void RecomputeTransactions()
        {
            Stores = new Dictionary<int, ReportForOneStore>();
            _allStores = null;
            var from = DateStart;
            var to = DateEnd.AddDays(1);
            var transactions = Transaction.Find(0, null, null, 0, 0, null, from, to, 0, TransactionType.None, 0, TransactionSearchOptions.None);
            var byId = transactions.ToDictionary(t => t.Id);
            using (var conn = Sql.GetConnection())
            using (var reader = Sql.CreateCommand(conn, @"select orderline.idOrder, orderline.data from orderline inner join [order] on [order].id = orderline.idOrder
where [order].DateCreated >= @from and [order].DateCreated < @to order by orderline.id",
                new SqlParameter("@from", SqlDbType.DateTime2) { Value = from }, new SqlParameter("@to", SqlDbType.DateTime2) { Value = to }).ExecuteReader())
            {
                while (reader.Read())
                {
                    if (byId.TryGetValue(reader.GetInt32(0), out var transaction))
                    {
                        transaction.Lines.Add(Transaction.ReadLine(reader[1]));
                    }
                }
            }
            var customers = GlobalDb.DefaultNotNull.Customers;
            foreach (var transaction in transactions)
            {
                if (transaction.Type == TransactionType.Sales)
                {
                    if (Scope != ReportScope.All && transaction.IsWeb != (Scope == ReportScope.Web))
                    {
                        continue;
                    }
                    if (IdGroup != 0 && customers.Cache(transaction.IdCustomer)?.IdGroups?.Contains(IdGroup) != true)
                    {
                        continue;
                    }
                }
                GetOrAdd(transaction.IdStore).AddTransaction(transaction);
            }
            foreach (var count in CashierCounts.FindByDate(from, to))
            {
                var report = GetOrAdd(count.IdStore);
                report.Cashiers = report.Cashiers ?? new List<CashierCounts>();
                report.Cashiers.Add(count);
            }
            if (IsLive)
            {
                ComputeCurrentInventory();
            }
            DateComputed = DateTime.Now;
        }

        /// <summary>
        /// Counts the stock at cost now, per store, main category (with its parents) and brand;
        /// and the balances of the gift cards, of the security deposits, of the points customers
        /// can exchange and of the credit notes.
        /// </summary>
        public void ComputeCurrentInventory()
        {
            _allStores = null;
            foreach (var report in Stores.Values)
            {
                report.TotalInventory = report.InventoryInTransfer = 0;
                report.InventoryByCategory = new Dictionary<int, decimal>();
            }
            var categories = GlobalDb.DefaultNotNull.Categories;
            foreach (var product in Product.FindAll(false).Where(p => p.Inventories != null))
            {
                var keys = new HashSet<int>();
                for (var c = categories.Cache(product.IdCategoryDefault); c != null && keys.Add(c.Id); c = c.IdParent == 0 ? null : categories.Cache(c.IdParent))
                {
                }
                if (keys.Count == 0)
                {
                    keys.Add(0);
                }
                if (product.IdCategoryBrand != 0)
                {
                    keys.Add(product.IdCategoryBrand);
                }
                foreach (var inventory in product.Inventories)
                {
                    var report = GetOrAdd(inventory.Key);
                    var value = inventory.Value.Qty * product.CostTotal;
                    report.TotalInventory += value;
                    report.InventoryInTransfer += inventory.Value.QtyInTransfer * product.CostTotal;
                    foreach (var key in keys)
                    {
                        Util.AddToDictionary(report.InventoryByCategory, key, value);
                    }
                }
            }
            GiftCards = Sql.DbNullToDecimal(Sql.ExectScalar("select sum(amount) from Gift"));
            SecurityDeposit = Sql.DbNullToDecimal(Sql.ExectScalar("select sum(orderline.SubTotal) from orderline inner join products on products.id = orderline.idProduct where products.code = @code",
                new SqlParameter("@code", "DepotSecurite")));
            var sales = Transaction.FindByDate(DateTime.MinValue, DateTime.MaxValue, TransactionType.Sales);
            CreditNotes = -sales.Sum(t => t.Payment?.Get(PaymentMethod.CreditAndDebitNote) ?? 0);
            var settings = Pos.Shared.Settings.Current;
            PointsValue = sales.Where(t => t.IdCustomer != 0).GroupBy(t => t.IdCustomer)
                .Select(g => Math.Floor((decimal)g.Sum(t => t.Stamps - t.StampsUsed) / settings.StampExchangeNb))
                .Where(n => n > 0).Sum(n => n * (decimal)settings.StampExchangeValue);
        }

        /// <summary>Adds the figures of another report (of the next period) to these.</summary>
        public void Add(Report other)
        {
            _allStores = null;
            foreach (var report in other.Stores.Values)
            {
                GetOrAdd(report.IdStore).Add(report);
            }
            DateEnd = other.DateEnd > DateEnd ? other.DateEnd : DateEnd;
        }

        /// <summary>Saves the report in place of the one saved for the same period, scope and group.</summary>
        public void Save()
        {
            var parameters = new[]
            {
                new SqlParameter("@d", SqlDbType.DateTime2) { Value = DateStart }, new SqlParameter("@t", (int)Type), new SqlParameter("@s", (int)Scope), new SqlParameter("@g", IdGroup),
                new SqlParameter("@data", System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this))),
            };
            Sql.ExectSql("delete from Reports where DateStart = @d and Type = @t and Scope = @s and IdGroup = @g; insert into Reports (DateStart, Type, Scope, IdGroup, data) values (@d, @t, @s, @g, @data)", parameters);
        }

        /// <summary>The saved reports of each day, oldest first; the days over since the first transaction that have none are computed and saved first.</summary>
        public static List<Report> FindAll()
        {
            var all = Load(" where Type = @t and Scope = @s and IdGroup = @g", DateTime.MinValue, ReportType.Day, ReportScope.All, 0)
                .GroupBy(r => r.DateStart).ToDictionary(g => g.Key, g => g.Last());
            var first = Sql.ExectScalar("select min(DateCreated) from [Order] where DateCreated >= @min", new SqlParameter("@min", (DateTime)System.Data.SqlTypes.SqlDateTime.MinValue));
            if (first is DateTime day)
            {
                for (day = day.Date; day < DateTime.Today; day = day.AddDays(1))
                {
                    if (!all.ContainsKey(day))
                    {
                        all[day] = Get(day, ReportType.Day, ReportScope.All, 0);
                    }
                }
            }
            return all.Values.OrderBy(r => r.DateStart).ToList();
        }

        private static List<Report> Load(string where, DateTime dateStart, ReportType type, ReportScope scope, int idGroup)
        {
            var list = new List<Report>();
            using (var conn = Sql.GetConnection())
            using (var reader = Sql.CreateCommand(conn, "select data from Reports" + where + " order by id",
                new SqlParameter("@d", SqlDbType.DateTime2) { Value = dateStart }, new SqlParameter("@t", (int)type), new SqlParameter("@s", (int)scope), new SqlParameter("@g", idGroup)).ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(JsonConvert.DeserializeObject<Report>(System.Text.Encoding.UTF8.GetString((byte[])reader[0])));
                }
            }
            return list;
        }

        public override string ToString() => $"Rapport {TypeStr} du {DateStart:yyyy-MM-dd} au {DateEnd:yyyy-MM-dd}";
    }
}
