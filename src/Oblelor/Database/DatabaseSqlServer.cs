/*
 * Builds one table object per kind of data, all on the same communication server, and exposes them
 * through IDatabase. The parameterless constructor uses the current server and settings, while the
 * other takes both from the caller. Every instance gets its own tables and its own scheduler.
 */
using Pos.Shared;

namespace Oblelor.Database
{
    /// <summary>The site's data in its SQL Server database; changes are told to the clients of the communication server.</summary>
    public class DatabaseSqlServer : IDatabase
    {
        /// <summary>A database on the site's communication server and settings, apart from GlobalDb.Default (its own copies of the objects).</summary>
        public DatabaseSqlServer() : this(CommunicationServer.Current, Pos.Shared.Settings.Current)
        {
        }

        /// <summary>
        /// All tables share the one server, so changes made through any of them are reported on
        /// that server; the strings given here are the table names passed to the base class.
        /// </summary>
        public DatabaseSqlServer(CommunicationServer server, ISettings settings)
        {
            // The settings are kept as given and are not read here.
            Settings = settings;
            Attributs = new DatabaseWithNotification<Attribut>("attributs", server);
            Categories = new DatabaseCategory(server);
            Customers = new DatabaseCustomer(server);
            Employees = new DatabaseEmployee(server);
            EmployeeOnline = new DatabaseWithNotification<EmployeeOnline>("EmployeesOnline", server);
            Groups = new DatabaseGroup(server);
            Products = new DatabaseProducts(server);
            Punchs = new DatabasePunch(server);
            QuickSelectPages = new DatabaseQuickSelectPage(server);
            Specifications = new DatabaseSpecification(server);
            Stickers = new DatabaseSticker(server);
            Stores = new DatabaseStore(server);
        }

        public ISettings Settings { get; }
        /// <summary>
        /// Each database gets its own scheduler, created empty along with it.
        /// </summary>
        public Scheduler Scheduler { get; } = new Scheduler();
        public DatabaseWithNotification<Attribut> Attributs { get; }
        public DatabaseCategory Categories { get; }
        public DatabaseCustomer Customers { get; }
        public DatabaseEmployee Employees { get; }
        public DatabaseWithNotification<EmployeeOnline> EmployeeOnline { get; }
        public DatabaseGroup Groups { get; }
        public DatabaseProducts Products { get; }
        public DatabasePunch Punchs { get; }
        public DatabaseQuickSelectPage QuickSelectPages { get; }
        public DatabaseSpecification Specifications { get; }
        public DatabaseSticker Stickers { get; }
        public DatabaseStore Stores { get; }
    }
}
