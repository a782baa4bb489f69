using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using WebSite;

namespace Pos.Shared
{
    /// <summary>The sales of one day, per store and product, from the lines of the sales transactions.</summary>
    public class SaleStats
    {
        public DateTime Date { get; set; }
        public List<SalePerStoreAndProduct> Stat { get; set; }

        /// <summary>The stats of each day with sales from (included) to (excluded; no end when null), oldest first.</summary>
        public static List<SaleStats> GetStatsSince(DateTime from, DateTime? to = null)
        {
            var rows = new List<Tuple<DateTime, SalePerStoreAndProduct>>();
            var parameters = new List<SqlParameter> { new SqlParameter("@from", SqlDbType.DateTime2) { Value = from }, new SqlParameter("@type", (int)TransactionType.Sales) };
            if (to != null)
            {
                parameters.Add(new SqlParameter("@to", SqlDbType.DateTime2) { Value = to.Value });
            }
            using (var conn = Sql.GetConnection())
            using (var reader = Sql.CreateCommand(conn, @"select [order].DateCreated, [order].idStore, orderline.idProduct, orderline.Qty, orderline.SubTotal
from orderline inner join [order] on [order].id = orderline.idOrder
where [order].type = @type and [order].DateCreated >= @from" + (to == null ? "" : " and [order].DateCreated < @to"), parameters.ToArray()).ExecuteReader())
            {
                while (reader.Read())
                {
                    rows.Add(Tuple.Create(reader.GetDateTime(0).Date, new SalePerStoreAndProduct
                    {
                        IdStore = Sql.DbNullToInt(reader[1]), IdProduct = Sql.DbNullToInt(reader[2]), Qty = Sql.DbNullToDecimal(reader[3]), Total = Sql.DbNullToDecimal(reader[4]),
                    }));
                }
            }
            return rows.GroupBy(r => r.Item1).OrderBy(g => g.Key)
                .Select(day => new SaleStats { Date = day.Key, Stat = Sum(day.Select(r => r.Item2)) }).ToList();
        }

        /// <summary>
        /// Brings the stats up to today. They are read from the sales transactions each time they
        /// are asked for (GetStatsSince), so there is nothing stored to bring up to date.
        /// </summary>
        public static void RecomputeToDate()
        {
        }

        /// <summary>The stats summed per week, weeks starting on that day; each dated on its first day, oldest first.</summary>
        public static List<SaleStats> GroupByWeek(List<SaleStats> stats, DayOfWeek firstDayOfWeek) =>
            stats.GroupBy(s => s.Date.Date.AddDays(-(((int)s.Date.DayOfWeek - (int)firstDayOfWeek + 7) % 7))).OrderBy(g => g.Key)
                .Select(week => new SaleStats { Date = week.Key, Stat = Sum(week.SelectMany(s => s.Stat)) }).ToList();

        /// <summary>The sales from (included) to (excluded), per store and product.</summary>
        public static List<SalePerStoreAndProduct> GetTotalStatsBetween(DateTime from, DateTime to) =>
            Sum(GetStatsSince(from, to).SelectMany(s => s.Stat));

        private static List<SalePerStoreAndProduct> Sum(IEnumerable<SalePerStoreAndProduct> sales) =>
            sales.GroupBy(s => new { s.IdStore, s.IdProduct })
                .Select(g => new SalePerStoreAndProduct { IdStore = g.Key.IdStore, IdProduct = g.Key.IdProduct, Qty = g.Sum(s => s.Qty), Total = g.Sum(s => s.Total) }).ToList();
    }
}
