/*
 * Keeps partner referrers in the "referrers" table through one static table handle shared by every
 * instance. Save upserts the object and Delete removes it by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblelor;
using Oblelor.Database;

namespace Pos.Shared
{
    /// <summary>A partner site whose links carry ?ref=Code (table referrers).</summary>
    public class Referrer : StandardObject
    {
        private static readonly DatabaseWithNotification<Referrer> _table = new DatabaseWithNotification<Referrer>("referrers", null);

        public string Code { get; set; }
        public string Name { get; set; }

        public static List<Referrer> FindAll() => _table.Find();

        public void Save() => _table.Upsert(this);

        public void Delete() => _table.Delete(Id);

        /// <summary>
        /// Reads every row through Find and compares codes with ordinal case-insensitive equality,
        /// so "abc" finds a Code of "ABC"; returns null when nothing matches.
        /// </summary>
        public static Referrer Select(string code) =>
            _table.Find().FirstOrDefault(r => string.Equals(r.Code, code, StringComparison.OrdinalIgnoreCase));
    }
}
