/*
 * Sets the title of the store transfer report page. Before that, it checks that both store ids are
 * given, that the user holds the advanced-reports permission, and that the user can access at
 * least one of the two stores.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using WebSite;

namespace WebSite.Admin
{
  public partial class PageReportTransfer : AdminPage
  {
    protected HtmlGenericControl lblTitle;
    protected ucDateRangePicker ucDateRangePicker1;

    protected void Page_Load(object sender, EventArgs e)
    {
      var idStoreFrom = Pos.Shared.Util.StrToInt(Request.QueryString["idStoreFrom"], 0);
      var idStoreTo = Pos.Shared.Util.StrToInt(Request.QueryString["idStoreTo"], 0);
      // A missing or non-numeric id parses to 0, which stops the page with an error before any
      // permission check runs.
      if (idStoreFrom == 0 || idStoreTo == 0)
      {
        UserMessage.AddMessage(MsgCategory.Error, "Magasins non spécifié");
        return;
      }

      SessionVariable.EnsurePermission(Pos.Shared.Permission.AdvancedReports);
      if (!SessionVariable.HasAccess(idStoreFrom) && !SessionVariable.HasAccess(idStoreTo))
      {
        UserMessage.AddMessage(MsgCategory.Error, "Vous n'avez pas accès ce rapport");
        return;
      }

      this.lblTitle.InnerText = string.Format("Transfert de {0} vers {1}", Db.Stores.GetStoreName(idStoreFrom), Db.Stores.GetStoreName(idStoreTo));
    }
  }
}
