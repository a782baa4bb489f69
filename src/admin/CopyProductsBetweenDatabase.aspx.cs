/*
 * Serves an admin page whose code-behind does no work on load.
 */
namespace WebSite.Admin
{
	using System;
	using System.Web.UI;

	public partial class CopyProductsBetweenDatabase : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
