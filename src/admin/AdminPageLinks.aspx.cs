/*
 * Exposes the configured site links to page script as the JavaScript variable _links on every
 * load.
 */
namespace WebSite.Admin
{
	using Pos.Shared;
	using System;
	using System.Web.UI;

	public partial class AdminPageLinks : Page
	{
		protected void Page_Load(object sender, EventArgs e)
        {
			UtilWeb.RegisterJavascriptVariable(this, "_links", Settings.Current.Links);
		}
	}
}
