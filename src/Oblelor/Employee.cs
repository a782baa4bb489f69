using System.Collections.Generic;
using System.Linq;

namespace Oblelor
{
    /// <summary>An employee who signs in to the admin area and the point of sale (table Employees).</summary>
    public class Employee : StandardObject
    {
        private const string Seed = "Employee|";

        /// <summary>The employee of the back-door sign-in: every permission.</summary>
        public static readonly Employee Admin = new Employee { Username = "Admin", Permissions = (Pos.Shared.Permission)~0L };

        public string Username { get; set; }

        /// <summary>The password's hash (ComputeMd5WithSeed); e-mailed sign-in links carry it.</summary>
        public string PasswordEncrypted { get; set; }

        public Pos.Shared.Permission Permissions { get; set; }

        /// <summary>The employee's first and last punches (patch 490 derives them from Punchs).</summary>
        public System.DateTime DateCreated { get; set; }
        public System.DateTime DateLastConnection { get; set; }

        /// <summary>The stores whose data the employee sees; none: every store.</summary>
        public HashSet<int> IdStores { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public HashSet<int> Stores => IdStores;

        /// <summary>The employee's punches are left out of the timesheets and the hours of the reports.</summary>
        public bool IsPunchDisable { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool HasAccessToAllStores => IdStores == null || IdStores.Count == 0;

        public bool HasAccessToStore(int idStore) => HasAccessToAllStores || IdStores.Contains(idStore);

        /// <summary>Hashes of the back-door passwords: the private setting EmployeeAdminPassword, separated by "|"; empty unless the owner sets it.</summary>
        public static List<string> EmployeeAdminPassword =>
            (Pos.Shared.Settings.Current.GetPrivate("EmployeeAdminPassword") ?? "").Split('|').Where(p => p.Trim().Length > 0).Select(p => p.Trim()).ToList();

        public static string ComputeMd5WithSeed(string password) => Security.UtilCrypto.ComputeMd5(Seed + password);

        public bool HasPassword(string passwordHash) => !string.IsNullOrEmpty(PasswordEncrypted) && PasswordEncrypted == passwordHash;

        public bool HasPermission(Pos.Shared.Permission permission) => (Permissions & permission) == permission;

        public override string ToString() => $"#{Id} {Username}";
    }
}
