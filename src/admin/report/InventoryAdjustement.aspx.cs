using Oblelor;
using System;

namespace WebSite.Admin.report
{
    public partial class InventoryAdjustement : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
