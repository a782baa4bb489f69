/*
 * Listing filter page whose empty Page_Load runs no server code on load.
 */
using Oblelor.Database;
using Oblelor.OblelorWeb;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Pos.Shared;

namespace WebSite.Fr
{
    public class ListingFilter : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
