/*
 * The employee table, named Employees, with a lookup of the user name by id that returns an empty
 * string for an unknown id.
 */
using Pos.Shared;

namespace Oblelor.Database
{
    public class DatabaseEmployee : DatabaseWithNotification<Employee>
    {
        public DatabaseEmployee(CommunicationServer server) : base("Employees", server)
        {
        }

        /// <summary>The employee's user name; empty for none.</summary>
        public string GetEmployeeName(int idEmployee) => Get(idEmployee)?.Username ?? "";
    }
}
