/*
 * Code-behind for the file upload user control; Page_Load does nothing.
 */
using System;
using System.Web.UI;

namespace WebSite.Admin
{
    public partial class ucFileUpload : UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
