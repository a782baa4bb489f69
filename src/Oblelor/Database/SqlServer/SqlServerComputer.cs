using System.Collections.Generic;
using System.Data.SqlClient;
using WebSite;

namespace Oblelor.Database.SqlServer
{
    /// <summary>The point-of-sale computers of the table Computers.</summary>
    public class SqlServerComputer
    {
        /// <summary>The name of each computer, by its point of sale's id.</summary>
        public Dictionary<int, string> NamesByPos()
        {
            var names = new Dictionary<int, string>();
            using (var conn = Sql.GetConnection())
            using (var reader = new SqlCommand("select pos, ComputerName from Computers", conn).ExecuteReader())
            {
                while (reader.Read())
                {
                    names[Sql.DbNullToInt(reader[0])] = Sql.DbNullToString(reader[1]);
                }
            }
            return names;
        }
    }
}
