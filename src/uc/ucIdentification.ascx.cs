/*
 * User control holding a customer's name, email, phone and password fields with their validators.
 * Bind fills the fields from a customer and requires a password only when the customer has none.
 * Hydrate copies the fields back, hashes any new password, and rejects an invalid email.
 */
using Oblelor.OblelorWeb;
using Pos.Shared;
using System;
using Oblelor.Security;
using Oblelor.Types;
using Oblelor.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite.uc
{
    public class ucIdentification : System.Web.UI.UserControl
    {
        protected TextBox txtFirstName;
        protected RequiredFieldValidator valReqFirstName;
        protected TextBox txtNom;
        protected RequiredFieldValidator valReqLastName;
        protected TextBox txtEmail;
        protected RequiredFieldValidator valReqEmail;
        protected RegularExpressionValidator rRegExEmail;
        protected TextBox txtPhone;
        protected TextBox txtPassword;
        protected RequiredFieldValidator valReqPassword;
        protected TextBox txtPasswordConfirm;
        protected RequiredFieldValidator valReqPasswordConfirm;
        protected CompareValidator valReqPasswordSame;

        protected void Page_Load(object sender, EventArgs e)
        {
            rRegExEmail.ValidationExpression =
                @"^(([-._+0-9a-zA-Z'])+@(([0-9a-zA-Z])+([-0-9a-zA-Z])*\.)+[a-zA-Z]{2,9})$";
        }

        public string Email => txtEmail.Text;

        public void Bind(Customer customer)
        {
            txtFirstName.Text = customer.FirstName;
            txtNom.Text = customer.LastName;
            txtEmail.Text = customer.Email;
            txtPhone.Text = customer.Phone;
            // A customer with a stored password may leave all three password checks off and both
            // boxes empty.
            valReqPassword.Enabled = valReqPasswordConfirm.Enabled = valReqPasswordSame.Enabled = string.IsNullOrWhiteSpace(customer.Password);
        }

        public void Hydrate(Customer c)
        {
            // Email is copied untrimmed, unlike the other fields.
            c.Email = Email;
            c.FirstName = txtFirstName.Text.Trim();
            c.LastName = txtNom.Text.Trim();
            c.Phone = txtPhone.Text.Trim();
            // An empty password box leaves the existing password untouched.
            if (txtPassword.Text.Length > 0) c.Password = Oblelor.Security.UtilCrypto.ComputeMd5(txtPassword.Text);

            // This check runs after the fields are copied, so when it throws the customer already
            // holds the new values.
            if (!Util.IsEmailValid(c.Email))
            {
                throw new Oblelor.OblelorException(String.Format(Translation.GetText("EmailInvalid"), c.Email));
            }     
        }
    }
}
