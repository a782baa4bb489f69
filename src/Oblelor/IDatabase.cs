/*
 * The contract through which handlers reach the settings, the scheduler and each table;
 * DatabaseSqlServer implements it, and ApiBase takes GlobalDb.Default as its default.
 */
using Oblelor.Database;

namespace Oblelor
{
    /// <summary>The site's data, table by table.</summary>
    public interface IDatabase
    {
        ISettings Settings { get; }
        Scheduler Scheduler { get; }
        DatabaseWithNotification<Attribut> Attributs { get; }
        DatabaseCategory Categories { get; }
        DatabaseCustomer Customers { get; }
        DatabaseEmployee Employees { get; }
        DatabaseWithNotification<EmployeeOnline> EmployeeOnline { get; }
        DatabaseGroup Groups { get; }
        DatabaseProducts Products { get; }
        DatabasePunch Punchs { get; }
        DatabaseQuickSelectPage QuickSelectPages { get; }
        DatabaseSpecification Specifications { get; }
        DatabaseSticker Stickers { get; }
        DatabaseStore Stores { get; }
    }
}
