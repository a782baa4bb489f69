/*
 * Looks up the customer named by idCustomer, 0 when missing or invalid. When the customer is
 * found, the name goes into the heading label and the page title; otherwise both keep their markup
 * defaults.
 */
using Pos.Shared;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite.Admin
{
    public class CreditNotesHistory : AdminPage
    {
        protected Literal lblName;
		protected ucDateRangePicker ucDatePicker;
		
        protected void Page_Load(object sender, EventArgs e)
        {
            var idCustomer = Util.StrToInt(Request.QueryString["idCustomer"], 0);
            var customer = Db.Customers.Get(idCustomer);

			if (customer != null)
			{
                lblName.Text = "de " + customer.Name;
                this.Title = "Notes de crédit de " + customer.Name;
				
            }
		}
    }
}
