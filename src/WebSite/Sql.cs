/*
 * Opens connections to the site's SQL Server database and runs statements on it. Every helper
 * reads the connection string from configuration on each call. ExectSql and ExectScalar open, use
 * and dispose their own connection each time. The DbNullTo helpers turn null or DBNull column
 * values into defaults.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace WebSite
{
    /// <summary>The site's SQL Server database, from the "Oblelor" connection string of Web.config.</summary>
    public static class Sql
    {
        public static string ConnectionString => ConfigurationManager.ConnectionStrings["Oblelor"].ConnectionString;

        public static string DatabaseName => new SqlConnectionStringBuilder(ConnectionString).InitialCatalog;

        public static SqlConnection GetConnection() => GetConnection(null);

        /// <summary>An open connection to the site's database, or to another database of the same server.</summary>
        public static SqlConnection GetConnection(string database)
        {
            var builder = new SqlConnectionStringBuilder(ConnectionString);
            if (!string.IsNullOrWhiteSpace(database))
            {
                builder.InitialCatalog = database;
            }
            var conn = new SqlConnection(builder.ConnectionString);
            conn.Open();
            return conn;
        }

        public static SqlCommand CreateCommand(SqlConnection conn, string sql, params SqlParameter[] parameters)
        {
            var cmd = new SqlCommand(sql, conn);
            // A null array, passed explicitly, adds no parameters.
            cmd.Parameters.AddRange(parameters ?? new SqlParameter[0]);
            return cmd;
        }

        /// <summary>Runs the statement and returns the number of rows it affected.</summary>
        public static int ExectSql(string sql, SqlParameter[] parameters = null, int timeout = 30)
        {
            using (var conn = GetConnection())
            using (var cmd = CreateCommand(conn, sql, parameters))
            {
                // The timeout is in seconds, per SqlCommand.CommandTimeout, and 30 matches its
                // default.
                cmd.CommandTimeout = timeout;
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Runs the statement; a failure is only logged.</summary>
        public static void ExectSqlDontCare(string sql, SqlParameter[] parameters = null)
        {
            try
            {
                ExectSql(sql, parameters);
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("ExectSqlDontCare: " + sql, ex);
            }
        }

        public static object ExectScalar(string sql, params SqlParameter[] parameters)
        {
            using (var conn = GetConnection())
            using (var cmd = CreateCommand(conn, sql, parameters))
            {
                // Returns the first column of the first row: null when there is no row, and DBNull
                // when that value is NULL.
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Null and DBNull give the default. Other values go through Convert, which can throw on
        /// text that is not a number.
        /// </summary>
        public static int DbNullToInt(this object value, int defaultValue = 0) =>
            value == null || value is DBNull ? defaultValue : Convert.ToInt32(value);

        public static string DbNullToString(this object value, string defaultValue = "") =>
            value == null || value is DBNull ? defaultValue : Convert.ToString(value);

        public static long DbNullToInt64(this object value, long defaultValue = 0) =>
            value == null || value is DBNull ? defaultValue : Convert.ToInt64(value);

        public static decimal DbNullToDecimal(object value, decimal defaultValue = 0) =>
            value == null || value is DBNull ? defaultValue : Convert.ToDecimal(value);

        /// <summary>
        /// A missing value gives DateTime.MinValue, not a nullable result.
        /// </summary>
        public static DateTime DbNullToDateTime(this object value) =>
            value == null || value is DBNull ? DateTime.MinValue : Convert.ToDateTime(value);

        public static bool DbNullToBool(object value, bool defaultValue = false) =>
            value == null || value is DBNull ? defaultValue : Convert.ToBoolean(value);

        public static double DbNullToDouble(object value, double defaultValue = 0) =>
            value == null || value is DBNull ? defaultValue : Convert.ToDouble(value);
    }
}
