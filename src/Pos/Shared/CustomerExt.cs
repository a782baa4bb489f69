using System;
using System.Data.SqlClient;
using WebSite;

namespace Pos.Shared
{
    public static class CustomerExt
    {
        /// <summary>Stores the code of the customer's password-reset link; Guid.Empty clears it.</summary>
        public static void SetPasswordReset(Customer customer, Guid code)
        {
            Sql.ExectSql("update customer set passwordReset = @code where id = @id", new[]
            {
                new SqlParameter("@code", code == Guid.Empty ? (object)DBNull.Value : code), new SqlParameter("@id", customer.Id),
            });
        }
    }
}
