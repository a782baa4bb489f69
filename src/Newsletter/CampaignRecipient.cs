/*
 * Reads and writes one row of CampaignRecipients, keyed by IdUnique. Select loads that row or
 * returns null, and Save updates the row or inserts it when none exists.
 */
using System;
using System.Data.SqlClient;
using WebSite;

namespace Newsletter
{
    /// <summary>A recipient of a newsletter campaign (table CampaignRecipients), known by the guid of the links in its e-mail.</summary>
    public class CampaignRecipient
    {
        /// <summary>
        /// A new recipient gets a fresh guid, so Save on it inserts a row.
        /// </summary>
        public Guid IdUnique { get; set; } = Guid.NewGuid();
        public int IdUser { get; set; }
        public string Email { get; set; }
        public bool UnsubscribeByUser { get; set; }

        public static CampaignRecipient Select(Guid idUnique)
        {
            using (var conn = Sql.GetConnection())
            using (var reader = Sql.CreateCommand(conn, "select IdUser, Email, UnsubscribeByUser from CampaignRecipients where IdUnique = @id", new SqlParameter("@id", idUnique)).ExecuteReader())
            {
                // Null database values become the helpers' defaults, and an unknown guid yields
                // null rather than an empty recipient.
                return reader.Read()
                    ? new CampaignRecipient { IdUnique = idUnique, IdUser = Sql.DbNullToInt(reader[0]), Email = Sql.DbNullToString(reader[1]), UnsubscribeByUser = Sql.DbNullToBool(reader[2]) }
                    : null;
            }
        }

        public void Save()
        {
            var parameters = new[] { new SqlParameter("@id", IdUnique), new SqlParameter("@user", IdUser), new SqlParameter("@email", (object)Email ?? DBNull.Value), new SqlParameter("@unsub", UnsubscribeByUser) };
            // The update runs first; when it changes zero rows, the same values are inserted, so
            // Save works alike for new and existing guids.
            if (Sql.ExectSql("update CampaignRecipients set IdUser = @user, Email = @email, UnsubscribeByUser = @unsub where IdUnique = @id", parameters) == 0)
            {
                Sql.ExectSql("insert into CampaignRecipients (IdUnique, IdUser, Email, UnsubscribeByUser) values (@id, @user, @email, @unsub)",
                    new[] { new SqlParameter("@id", IdUnique), new SqlParameter("@user", IdUser), new SqlParameter("@email", (object)Email ?? DBNull.Value), new SqlParameter("@unsub", UnsubscribeByUser) });
            }
        }
    }
}
