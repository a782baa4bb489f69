/*
 * Builds the admin home page. After requiring the general-management permission, it shows or hides
 * links and sections according to the employee's permissions, the configured accounting platform
 * and whether the portfolio module is enabled. Only on the first request, not on postbacks, it
 * adds configuration warnings for a missing company e-mail and for having no store visible online.
 * Employees with the right permission also get the list of employees currently online passed to
 * the page script.
 */
using System;
using WebSite;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Pos.Shared;
using Oblelor.View;
using System.Linq;

namespace WebSite.Admin
{
	public class DefaultAdminPage : AdminPage
	{
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkReportPerformance;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkPortfolio;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkQB;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkAcomba;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkSage;
		protected System.Web.UI.HtmlControls.HtmlAnchor lblAvantage;
		protected System.Web.UI.HtmlControls.HtmlGenericControl divInternal;
		
		protected void Page_Load(object sender, EventArgs e)
		{
			SessionVariable.EnsurePermission(Permission.GeneralManagement);
			
			divInternal.Visible = SessionVariable.HasPermission(Permission.InternalLink);
			
			// Each accounting control is compared against the one configured platform, so at most
			// one of the four shows; a platform outside these four hides them all.
			var accounting = AccountingSetting.Current;
			lnkQB.Visible = accounting.Platform == AccountingPlatform.QB;
			lnkAcomba.Visible = accounting.Platform == AccountingPlatform.Acomba;
			lnkSage.Visible = accounting.Platform == AccountingPlatform.Sage50;
			lblAvantage.Visible = accounting.Platform == AccountingPlatform.Avantage;
			
            lnkPortfolio.Visible = Settings.Current.ModulePortfolioSettings.Enable;
            lnkReportPerformance.Visible = SessionVariable.HasPermission(Permission.FullReport);

			if (!IsPostBack)
			{
				// The e-mail warning goes only to employees who can manage e-mail settings, and it
				// links to the settings page.
				if (SessionVariable.HasPermission(Permission.EmailManagement) && string.IsNullOrWhiteSpace(Settings.Email))
				{
					UserMessage.AddMessage(MsgCategory.Warning, "Le courriel de l'entreprise n'a pas été configuré", "Configuration", "/admin/Settings.aspx", "Configuration Oblelor");
				}

                if (!Settings.DisableWebSite && !DatabaseInterface.ActiveStoresOnline.Any())
                {
                    UserMessage.AddMessage(MsgCategory.Warning, "Aucun magasin n'a été configuré pour être visible en ligne", "Configuration", "/admin/config/Magasin.aspx", "Configuration des magasin");
                }
			}
			
			if (SessionVariable.HasPermission(Permission.OnlineCustomerCanWorkHour))
			{
				// The view of online employees reaches the browser as the script variable
				// _currentlyOnline, and it is built only when the permission check above passes.
				UtilWeb.RegisterJavascriptVariable(this, "_currentlyOnline",
                    new ViewEmployeesOnline(Db, new Oblelor.Database.SqlServer.SqlServerComputer(), Db.EmployeeOnline.Find(), SessionVariable.CurrentEmployee));
			}
		}
	}
}
