/*
 * Registers the portfolio project chosen by the idPortfolio and idProject route values as the
 * _project JavaScript variable. idProject is a position in the portfolio's Projects list. When the
 * list holds more than one project, the page also registers URL and title pairs for the previous
 * and next projects, wrapping around at both ends.
 */
using Pos.Shared;
using Pos.Shared.Entities;
using Pos.Shared.Entities.Bai;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebSite.Pages;

namespace WebSite.Fr
{
    public partial class Project : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            ClientScript.SetBodyClass("project");
            int idPortfolio = Util.ToInt(RouteData.Values["idPortfolio"], 0);
            var portfolio = WebSite.Pages.Portfolio.Select(idPortfolio);
            if (portfolio != null)
            {
                int idProject = Util.ToInt(RouteData.Values["idProject"], 0);
                if (portfolio.Projects != null && portfolio.Projects.Count > idProject)
                {
                    UtilWeb.RegisterJavascriptVariable(this, "_project", portfolio.Projects[idProject]);

                    if (portfolio.Projects.Count > 1)
                    {
                        // Adding Count before subtracting keeps the result non-negative. With 3
                        // projects and idProject 0, (3 + 0 - 1) % 3 = 2, the last project.
                        int indexPrevious = (portfolio.Projects.Count + idProject - 1) % portfolio.Projects.Count;
                        var pp = portfolio.Projects[indexPrevious];
                        UtilWeb.RegisterJavascriptVariable(this, "_projectPrevious", new ac<string, string>(portfolio.GetUrl(pp, indexPrevious), pp.Title.Text));

                        // With 3 projects, idProject 2 gives (2 + 1) % 3 = 0, which wraps to the
                        // first project.
                        int indexNext = (idProject + 1) % portfolio.Projects.Count;
                        var p = portfolio.Projects[indexNext];
                        UtilWeb.RegisterJavascriptVariable(this, "_projectNext", new ac<string, string>(portfolio.GetUrl(p, indexNext), p.Title.Text));
                    }
                }
            }
        }
    }
}
