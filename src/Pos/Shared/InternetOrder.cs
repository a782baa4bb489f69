using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Oblelor;
using Oblelor.Database;

namespace Pos.Shared
{
    /// <summary>An order of the web site; while waiting for its payment, the customer's cart.</summary>
    public class InternetOrder : StandardObject
    {
        private static readonly DatabaseInternetOrder _table = new DatabaseInternetOrder();

        public int IdCustomer { get; set; }
        public InternetOrderStatus Status { get; set; }
        public int IdReferrer { get; set; }
        public DateTime DateModified { get; set; }
        public List<OrderLine> Lines { get; set; } = new List<OrderLine>();

        public int NbItems => (int)Lines.Sum(l => l.Qty);

        /// <summary>Total of the lines, before taxes.</summary>
        public decimal SubTotalItem => Lines.Sum(l => l.Qty * l.UnitPrice);

        public static InternetOrder Select(int id) => _table.Get(id);

        public static List<InternetOrder> FindByCustomer(int idCustomer, InternetOrderStatus status) =>
            _table.FindBy(idCustomer, status);

        public bool IsAlreadyConfirmed() => Status != InternetOrderStatus.WaitingPayment;

        /// <summary>Finds each line's product again and prices the lines of a cart at the product's price.</summary>
        public void Recalculate()
        {
            var products = GlobalDb.DefaultNotNull.Products;
            foreach (var line in Lines)
            {
                line.Product = products.Get(line.IdProduct);
                if (line.Product != null && Status == InternetOrderStatus.WaitingPayment)
                {
                    line.UnitPrice = line.Product.Price;
                }
            }
        }

        public void Save(string reason)
        {
            DateModified = DateTime.Now;
            _table.Upsert(this);
            Pos.LogFile.Log("orders", $"#{Id} {reason}");
        }

        private class DatabaseInternetOrder : DatabaseWithNotification<InternetOrder>
        {
            public DatabaseInternetOrder() : base("InternetOrder", null)
            {
            }

            public List<InternetOrder> FindBy(int idCustomer, InternetOrderStatus status) =>
                Select(" where IdCustomer = @c and Status = @s", new[] { new SqlParameter("@c", idCustomer), new SqlParameter("@s", (int)status) });

            protected override Dictionary<string, object> Columns(InternetOrder obj) => new Dictionary<string, object>
            {
                ["Status"] = (int)obj.Status, ["IdCustomer"] = obj.IdCustomer == 0 ? (object)null : obj.IdCustomer, ["DateModified"] = obj.DateModified,
            };
        }
    }
}
