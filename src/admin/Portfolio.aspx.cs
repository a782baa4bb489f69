/*
 * Passes portfolio data to page script: the full list, the portfolio named by the id query-string
 * value when it exists, and the module settings. When no such portfolio exists and the module is
 * enabled but cannot create items, the page redirects to the first portfolio. If there is none, an
 * empty portfolio is created first, so the page always ends up on an existing item.
 */
namespace WebSite.Admin
{
	using WebSite.Pages;
	using Pos.Shared;
	using System;
	using System.Linq;
	using System.Web.UI;

	public partial class PortfolioPage : AdminPage
    {
		protected void Page_Load(object sender, EventArgs e)
		{
            EnsurePermission(Permission.General);

            UtilWeb.RegisterJavascriptVariable(this, "_portfolios", Portfolio.Find());

			int id = Util.StrToInt(Request.QueryString["id"], 0);
            Portfolio portfolio = Portfolio.Select(id);

            if (portfolio != null)
            {
				UtilWeb.RegisterJavascriptVariable(this, "_portfolio", portfolio);
			}
            // Si le module est en select only il faut rediriger vers un item existant
			else if (Settings.Current.ModulePortfolioSettings.Enable && !Settings.Current.ModulePortfolioSettings.CanCreate)
			{
				portfolio = Portfolio.Find().FirstOrDefault();

				if (portfolio == null)
				{
					portfolio = new Portfolio();
					portfolio.Save();
				}

				Response.Redirect("Portfolio.aspx?id=" + portfolio.Id);
            }

            UtilWeb.RegisterJavascriptVariable(this, "_portfolioSettings", Settings.Current.ModulePortfolioSettings);
		}
	}
}
