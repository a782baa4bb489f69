/*
 * Checkout page whose empty Page_Load runs no server code of its own on load.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Oblelor.Controllers.PaymentPage;
using Pos.Shared;

namespace WebSite.Fr
{
    public class Caisse : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
