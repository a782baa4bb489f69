/*
 * Lets a customer set a new password from a reset link. Page_Load matches the GUID in the code
 * query parameter against the customer table's passwordReset column and loads that customer;
 * otherwise it shows an error and disables the form. cmdSave_Click stores the new password hash,
 * clears the reset code, logs the customer in and returns them to the last page visited.
 */
using Oblelor.Security;
using Pos.Shared;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite.Fr
{
    public partial class Password_Change : PublicPage
    {
        Customer _customer;

        protected void Page_Load(object sender, EventArgs e)
        {
            string code = Request.QueryString["code"];
            Guid guid;
            if (!string.IsNullOrWhiteSpace(code) && Guid.TryParse(code, out guid))
            {
                using (System.Data.SqlClient.SqlConnection conn = Sql.GetConnection(null))
                {
                    var cmd = new System.Data.SqlClient.SqlCommand("select top 1 id from customer (nolock) where passwordReset = @pCode", conn);
                    cmd.Parameters.Add("@pCode", System.Data.SqlDbType.UniqueIdentifier).Value = guid;
                    int id = Sql.DbNullToInt(cmd.ExecuteScalar());
                    // An id of 0 is treated as no matching reset code.
                    if (id == 0)
                    {
                        ErrorCode();
                    }
                    else
                    {
                        _customer = Db.Customers.Get(id);
                    }
                }
            }
            else
            {
                ErrorCode();
            }
        }

        private void ErrorCode()
        {
            UserMessage.AddMessage(MsgCategory.Error, lblErrorCode.Text);
            cmdSave.Enabled = false;
            txtPassword.Enabled = false;
            txtPasswordConfirm.Enabled = false;
        }

        protected void cmdSave_Click(object sender, EventArgs e)
        {
            _customer.Password = UtilCrypto.ComputeMd5(txtPassword.Text);
            _customer.LastLogIn = DateTime.Now;
            _customer.Save();
            // Setting the reset code to Guid.Empty means the GUID from this link no longer matches
            // the customer.
            Pos.Shared.CustomerExt.SetPasswordReset(_customer, Guid.Empty);

            SessionVariable.CurrentCustomerId = _customer.Id;
            SessionVariable.IsLogged = true;

            Response.Redirect(SessionVariable.LastPageVisited.ToString());
        }
    }
}
