/*
 * Loads every key and value of the settings table into a case-insensitive dictionary when an
 * instance is built, then answers reads from that copy. Update writes a value to the table,
 * inserting the row when no row was updated, and then refreshes the copy.
 */
using System;
using System.Collections.Concurrent;
using System.Data.SqlClient;
using System.Globalization;
using WebSite;

namespace Oblelor
{
    /// <summary>Settings stored as key and value in the settings table, read once and kept in memory.</summary>
    public class SettingsBase
    {
        protected readonly ConcurrentDictionary<string, string> Values = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public SettingsBase()
        {
            using (var conn = Sql.GetConnection())
            using (var reader = new SqlCommand("select [key], [value] from settings", conn).ExecuteReader())
            {
                while (reader.Read())
                {
                    // A database null is kept as null, and Get treats it like a missing key and
                    // returns the default.
                    Values[reader.GetString(0)] = Sql.DbNullToString(reader[1], null);
                }
            }
        }

        public string Get(string key, string defaultValue = null)
        {
            return Values.TryGetValue(key, out var value) && value != null ? value : defaultValue;
        }

        /// <summary>A setting that is never sent to the browser: its key starts with "_".</summary>
        public string GetPrivate(string key, string defaultValue = null)
        {
            return Get("_" + key, defaultValue);
        }

        public void Update(string key, object value)
        {
            // The value is formatted with the invariant culture, so 1.5m is stored as "1.5" in any
            // culture; a null value becomes null text and then DBNull.
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            var parameters = new[] { new SqlParameter("@key", key), new SqlParameter("@value", (object)text ?? DBNull.Value) };
            if (Sql.ExectSql("update settings set [value] = @value where [key] = @key", parameters) == 0)
            {
                // The insert gets its own parameter objects instead of reusing the update's.
                Sql.ExectSql("insert into settings ([key], [value]) values (@key, @value)",
                    new[] { new SqlParameter("@key", key), new SqlParameter("@value", (object)text ?? DBNull.Value) });
            }
            Values[key] = text;
        }

        protected bool GetBool(string key) => Pos.Shared.Util.ToBool(Get(key));

        protected int GetInt(string key) => Pos.Shared.Util.StrToInt(Get(key), 0);
    }
}
