/*
 * Registration page. On save it refuses an email already used by a customer. Otherwise it fills a
 * new customer from the identification control, saves it and logs it in. Errors become user
 * messages. The Javascripts property supplies script that hides the password section and the save
 * button until the fields before them hold a value.
 */
using Oblelor.OblelorWeb;
using Oblelor.Database;
using Oblelor.Security;
using Oblelor.Web;
using Pos.Shared;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite.Fr
{
    public class Inscription : PublicPage
    {
        protected WebSite.uc.ucIdentification ucIdentification1;
        protected Button cmdSave;

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void cmdSave_Click(object sender, EventArgs e)
        {
            if (IsPostBack)
            {
                var email = ucIdentification1.Email;
                var c = this.Db.Customers.GetByEmail(email);
                if (c != null)
                {
                    // The translated text is a format string, and its first placeholder receives
                    // the email.
                    UserMessage.AddMessage(MsgCategory.Error, String.Format(Translation.GetText("EmailInUseText"), email));
                }
                else
                {
                    try
                    {
                        c = new Customer();
                        // Hydrate throws on an invalid email before Save is reached, so nothing is
                        // stored and the catch shows the message instead.
                        this.ucIdentification1.Hydrate(c);
                        c.Save();
                        SessionVariable.Login(c);
                    }
                    catch (Exception ex)
                    {
                        UserMessage.AddMessage(MsgCategory.Exception, ex.Message);
                    }
                }
            }
        }


        protected string Javascripts
        {
            get
            {
                return
                    @"<script src=""/js/bsasper.js""></script>
  <script>
    $(function () {
      $(""input"").bsasper();
      if ($$('txtEmail').value === '') {
        $('#sectionPassword').hide();
      }
      if ($$('txtPassword').value === '') {
        $('#cmdSave').hide();
      }
      
      $('#txtEmail, #sectionCreate').change(function () {
        $('#sectionPassword').show();
      });
      $('#txtPassword').change(function () {
        $('#cmdSave').show();
      });
    });
  </script>";
            }
        }
    }
}
