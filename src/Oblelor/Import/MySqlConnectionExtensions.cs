using MySql.Data.MySqlClient;

namespace Oblelor.Import
{
    public static class MySqlConnectionExtensions
    {
        /// <summary>A command of the SQL text on the connection.</summary>
        public static MySqlCommand CreateCommand(this MySqlConnection connection, string sql) => new MySqlCommand(sql, connection);
    }
}
