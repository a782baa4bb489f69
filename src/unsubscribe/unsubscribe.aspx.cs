/*
 * Unsubscribe page whose empty Page_Load runs no server code on load.
 */
using System;

namespace WebSite.unsubscribe
{
    public class _default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
