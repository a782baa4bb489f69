/*
 * Code-behind for an email page; its load handler does nothing.
 */
using System;
using System.Web.UI;

namespace WebSite.Fr.emails
{
    public partial class OrderShippedPage : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

    }
}
