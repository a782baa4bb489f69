/*
 * Requires StoreEdit, then sets the Authorized flag of one Computers row by id with a
 * parameterized update. A missing or non-numeric id parses to 0 and changes nothing.
 */
using System;
using Pos.Shared;

namespace WebSite.Admin
{
	public partial class Security : System.Web.UI.Page
	{
		protected void Page_Load (object sender, EventArgs e)
		{
			SessionVariable.EnsurePermission(Permission.StoreEdit);
			int id = Pos.Shared.Util.StrToInt(Request["id"], 0);
			if (id != 0)
			{			
				// Without a parsable auth value, the flag is set to false.
				bool authorize = Pos.Shared.Util.StrToBool(Request["auth"], false);
				using (var cnn = Sql.GetConnection ())
				{
					var cmd = new System.Data.SqlClient.SqlCommand ("update Computers set Authorized = @pAuthorized where id = @pId", cnn);
					cmd.Parameters.Add ("@pId", System.Data.SqlDbType.Int).Value = id;
					cmd.Parameters.Add ("@pAuthorized", System.Data.SqlDbType.Bit).Value = authorize;
					cmd.ExecuteNonQuery ();
				}
			}
		}

	}
}
