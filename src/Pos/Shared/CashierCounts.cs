using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Oblelor;
using WebSite;

namespace Pos.Shared
{
    /// <summary>A cashier's close of a point of sale (table CashierCounts): what was counted against what the sales computed.</summary>
    public class CashierCounts : StandardObject
    {
        public int IdStore { get; set; }
        public int IdPos { get; set; }
        public DateTime Date { get; set; }
        /// <summary>Cash counted minus cash expected.</summary>
        public decimal Unbalance { get; set; }
        /// <summary>Money taken to the bank.</summary>
        public decimal Depot { get; set; }
        /// <summary>The payments other than cash were counted too.</summary>
        public bool IsOtherPaymentsReconcile { get; set; }
        public Dictionary<PaymentMethod, decimal> OtherPaymentsComputed { get; set; }
        public Dictionary<PaymentMethod, decimal> OtherPaymentsCounted { get; set; }

        /// <summary>The closes made from (included) to (excluded), oldest first.</summary>
        public static List<CashierCounts> FindByDate(DateTime from, DateTime to)
        {
            var list = new List<CashierCounts>();
            using (var conn = Sql.GetConnection())
            using (var reader = Sql.CreateCommand(conn, "select id, data from CashierCounts where Date >= @from and Date < @to order by Date, id",
                new SqlParameter("@from", SqlDbType.DateTime2) { Value = from }, new SqlParameter("@to", SqlDbType.DateTime2) { Value = to }).ExecuteReader())
            {
                while (reader.Read())
                {
                    var count = JsonConvert.DeserializeObject<CashierCounts>(System.Text.Encoding.UTF8.GetString((byte[])reader[1]));
                    count.Id = reader.GetInt32(0);
                    list.Add(count);
                }
            }
            return list;
        }
    }
}
