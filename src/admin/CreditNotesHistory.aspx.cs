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
            var isCustomerId = Util.StrToInt(Request.QueryString["idCustomer"], 0);
            var isCustomerName = Db.Customers.Get(isCustomerId);

			if (isCustomerName != null)
			{
                lblName.Text = "de " + isCustomerName.Name;
                this.Title = "Notes de crédit de " + isCustomerName.Name;
				
            }
		}
    }
}
