using MySql.Data.MySqlClient;
using WebSite.Admin.import.PrestaShop;

namespace WebSite.Admin.import
{
    public static class MySqlHelper
    {
        /// <summary>
        /// Get the database name used to upload products
        /// * Site database name if empty * 
        /// </summary>
        public static string DbName
        {
            get
            {
                // An empty setting falls back to the site database, so the import tables then
                // share the site database.
                if (string.IsNullOrWhiteSpace(Pos.Shared.Settings.Current.MySqlDatabase))
                {
                    return WebSite.Sql.DatabaseName;
                }

                return Pos.Shared.Settings.Current.MySqlDatabase;
            }
        }
        /// <summary>
        /// Get the username use to upload products
        /// </summary>
        public static string Username => string.IsNullOrWhiteSpace(Pos.Shared.Settings.Current.MySqlUsername) ? "root" : Pos.Shared.Settings.Current.MySqlUsername;

        /// <summary>
        /// Ke mot de passe a utiliser pour l'import des produits.
        /// </summary>
        public static string Password
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Pos.Shared.Settings.Current.MySqlPassword))
                {
                    // Used only when no password is set in settings.
                    return "YOUR_MYSQL_PASSWORD";
                }

                return Pos.Shared.Settings.Current.MySqlPassword;
            }
        }

        /// <summary>
        /// New connection to mysql environment
        /// </summary>
        /// <returns>new opened connection</returns>
        public static MySqlConnection GetConnection()
        {
            var builder = new MySqlConnectionStringBuilder
            {
                Server = "localhost",
                UserID = Username,
                Password = MySqlHelper.Password,
                Database = DbName
            };
            MySqlConnection connection = new MySqlConnection(builder.ConnectionString);
            connection.Open();

            return connection;
        }

        /// <summary>
        /// Execute mysql query without any result
        /// </summary>
        /// <param name="s">query</param>
        /// <returns>number of rows affected</returns>
        public static int ExecuteNotQuery(string s)
        {
            using (MySqlConnection connection = GetConnection())
            using (MySqlCommand command = new MySqlCommand(s, connection))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Execute mysql query with a scalar result
        /// </summary>
        /// <param name="s">query</param>
        /// <param name="parameters">the parameters</param>
        /// <returns>the scalar result</returns>
        public static object ExecuteScalar(string s, params MySqlParameter[] parameters)
        {
            using (MySqlConnection connection = GetConnection())
            using (MySqlCommand command = new MySqlCommand(s, connection))
            {
                if (parameters != null)
                {
                    foreach (var p in parameters)
                    {
                        command.Parameters.Add(p);
                    }
                }

                return command.ExecuteScalar();
            }
        }
    }
}
