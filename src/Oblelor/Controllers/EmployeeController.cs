/*
 * Looks up employees by user name through a one-minute cache shared by all instances;
 * DefaultDatabase must be set before Cache runs.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Oblelor.Database;

namespace Oblelor.Controllers
{
    public class EmployeeController
    {
        private static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Keys ignore case, so "Bob" and "bob" share one entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Tuple<DateTime, Employee>> _cache = new ConcurrentDictionary<string, Tuple<DateTime, Employee>>(StringComparer.OrdinalIgnoreCase);

        public static DatabaseWithNotification<Employee> DefaultDatabase { get; set; }

        /// <summary>The employee of the user name (or the back door's Admin), read again from the database after a minute; null when none.</summary>
        public Employee Cache(string username)
        {
            // An entry older than a minute is read again, so one stored at 10:00:00 is reused
            // until 10:00:59.
            if (_cache.TryGetValue(username, out var cached) && DateTime.Now - cached.Item1 < CacheDuration)
            {
                return cached.Item2;
            }
            var employee = DefaultDatabase.Find().FirstOrDefault(e => string.Equals(e.Username, username, StringComparison.OrdinalIgnoreCase))
                ?? (username == Employee.Admin.Username ? Employee.Admin : null);
            // Null results are cached too, so an unknown name is not looked up again for a minute.
            _cache[username] = Tuple.Create(DateTime.Now, employee);
            return employee;
        }
    }
}
