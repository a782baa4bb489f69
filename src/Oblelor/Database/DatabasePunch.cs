using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Pos.Shared;

namespace Oblelor.Database
{
    /// <summary>The punches (table Punchs), with the employee, the store and the time punched in (column date) beside their data.</summary>
    public class DatabasePunch : DatabaseWithNotification<Punch>
    {
        public DatabasePunch(CommunicationServer server) : base("Punchs", server)
        {
        }

        /// <summary>The punches punched in from 'from' until before 'to'.</summary>
        public List<Punch> FindByDate(DateTime from, DateTime to) =>
            Select(" where [date] >= @from and [date] < @to", new[] { new SqlParameter("@from", from), new SqlParameter("@to", to) });

        public List<Punch> FindByEmployee(int idEmployee, DateTime from, DateTime to) =>
            Select(" where idEmployee = @e and [date] >= @from and [date] < @to", new[] { new SqlParameter("@e", idEmployee), new SqlParameter("@from", from), new SqlParameter("@to", to) });

        /// <summary>The punches at those stores (at every store for none).</summary>
        public List<Punch> FindByStores(ICollection<int> idStores, DateTime from, DateTime to) =>
            FindByDate(from, to).Where(p => idStores == null || idStores.Count == 0 || idStores.Contains(p.IdStore)).ToList();

        protected override Dictionary<string, object> Columns(Punch obj) => new Dictionary<string, object>
        {
            ["idEmployee"] = obj.IdEmployee, ["date"] = obj.TimePunchIn, ["idStore"] = obj.IdStore,
        };
    }
}
