/*
 * Turns the punch-in records of online employees into display lines. Each employee's username and
 * store name are looked up in lists fetched once through db.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblelor.Database.SqlServer;

namespace Oblelor.View
{
    /// <summary>The employees punched in now, for the admin pages: name, store and since when.</summary>
    public class ViewEmployeesOnline
    {
        public class Line
        {
            public string Name;
            public string Store;
            public DateTime Since;
            public bool IsMe;
        }

        public List<Line> Employees { get; }

        public ViewEmployeesOnline(IDatabase db, SqlServerComputer computers, List<EmployeeOnline> online, Employee current)
        {
            var employees = db.Employees.Find();
            var stores = db.Stores.Find();
            // A record whose employee or store is not found gets a null name or store; IsMe is
            // false when current is null.
            Employees = online.Select(o => new Line
            {
                Name = employees.FirstOrDefault(e => e.Id == o.IdEmployee)?.Username,
                Store = stores.FirstOrDefault(s => s.Id == o.IdStore)?.Name,
                Since = o.DatePunchIn,
                IsMe = current?.Id == o.IdEmployee,
            }).ToList();
        }
    }
}
