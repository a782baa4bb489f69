using System;
using Oblelor.Database;

namespace Oblelor
{
    /// <summary>The employees punched in (table EmployeesOnline).</summary>
    public static class EmployeeOnlineExtensions
    {
        /// <summary>Punches out every employee still punched in: each gets the punch of the period from their punch-in until now (table Punchs) and is no longer online. Returns how many.</summary>
        public static int PunchOutEveryone(this DatabaseWithNotification<EmployeeOnline> table)
        {
            var online = table.Find();
            foreach (var employee in online)
            {
                GlobalDb.DefaultNotNull.Punchs.Upsert(new Punch
                {
                    IdEmployee = employee.IdEmployee, IdStore = employee.IdStore, Name = GlobalDb.DefaultNotNull.Employees.Get(employee.IdEmployee)?.Username,
                    TimePunchIn = employee.DatePunchIn, TimePunchOut = DateTime.Now,
                });
                table.Delete(employee.Id);
            }
            return online.Count;
        }
    }
}
