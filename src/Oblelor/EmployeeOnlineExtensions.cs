using System;
using System.Data.SqlClient;
using Oblelor.Database;
using WebSite;

namespace Oblelor
{
    /// <summary>The employees punched in (table EmployeesOnline).</summary>
    public static class EmployeeOnlineExtensions
    {
        /// <summary>Punches out every employee still punched in: each gets a punch now (table Punchs) and is no longer online. Returns how many.</summary>
        public static int PunchOutEveryone(this DatabaseWithNotification<EmployeeOnline> table)
        {
            var online = table.Find();
            foreach (var employee in online)
            {
                Sql.ExectSql("insert into Punchs (idEmployee, [date]) values (@e, @d)", new[] { new SqlParameter("@e", employee.IdEmployee), new SqlParameter("@d", DateTime.Now) });
                table.Delete(employee.Id);
            }
            return online.Count;
        }
    }
}
