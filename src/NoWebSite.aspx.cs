/*
 * Page whose load handler is empty, so it runs no server-side logic.
 */
using System;
using Oblelor;
using Pos.Shared;

namespace WebSite
{
    public partial class NoWebSite : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
