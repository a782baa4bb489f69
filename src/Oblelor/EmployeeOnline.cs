using System;

namespace Oblelor
{
    /// <summary>An employee punched in at a store, as the point of sale records it (table EmployeesOnline).</summary>
    public class EmployeeOnline : StandardObject
    {
        public int IdEmployee { get; set; }
        public int IdStore { get; set; }
        public DateTime DatePunchIn { get; set; }
    }
}
