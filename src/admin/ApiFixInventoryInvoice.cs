/*
 * Overwrites the inventory-before value stored on one order line from an admin JSON request. The
 * line id and new value come from the query string; a missing or zero id returns false without
 * opening a connection, and otherwise the result is true only when the update changed exactly one
 * row.
 */
using Pos.Shared;
using System;
using System.Web;
using Oblelor.Api;
using WebSite;

namespace WebSite.Admin
{
    public class ApiFixInventoryInvoice : ApiBaseJson
    {
        public override string HandlerPath => "admin/api/fix-inventory-invoice";

        public ApiFixInventoryInvoice() : base(true)
        {
        }

        public override object _ProcessRequest(HttpContext context)
        {
            int idOrderLine = Util.StrToInt(context.Request.QueryString["idOrderLine"], 0);
            if (idOrderLine != 0)
            {
                decimal newValue = Util.StrToDecimal(context.Request.QueryString["invBefore"], false);
                using (var c = Sql.GetConnection())
                {
                    var cmd = new System.Data.SqlClient.SqlCommand("update orderline set InvBefore = @pInvBefore where id = @pIdOrderLine", c);
                    cmd.Parameters.Add("@pInvBefore", System.Data.SqlDbType.Decimal).Value = newValue;
                    cmd.Parameters.Add("@pIdOrderLine", System.Data.SqlDbType.Int).Value = idOrderLine;
                    // An id that matches no order line updates zero rows and so yields false.
                    return cmd.ExecuteNonQuery() == 1;
                }
            }
            return false;
        }
    }
}
