/*
 * Adds one row to ReferrerActions for each action that is logged.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using WebSite;

namespace Oblelor.Models
{
    /// <summary>What a visitor sent by a referrer did (table ReferrerActions).</summary>
    public static class ReferrerAction
    {
        public static void Log(HttpRequest request, int idReferrer, ReferrerActionType type)
        {
            // Records the server clock's local time, the client address or NULL when it is
            // unknown, and the full requested URL; the type is stored as its integer value.
            Sql.ExectSql("insert into ReferrerActions (IdReferrer, Type, Date, Ip, Url) values (@referrer, @type, @date, @ip, @url)", new[]
            {
                new SqlParameter("@referrer", idReferrer), new SqlParameter("@type", (int)type), new SqlParameter("@date", DateTime.Now),
                new SqlParameter("@ip", (object)request.UserHostAddress ?? DBNull.Value), new SqlParameter("@url", request.Url.ToString()),
            });
        }
    }
}
