/*
 * Lets referrer managers list, add, edit and delete referrers in a grid. The list is loaded when
 * the page object is built, once per request. It is rebound in PreRender, after the event handlers
 * have run, so the grid shows any changes they made.
 */
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebSite;

namespace WebSite.Admin
{
  public partial class PageReferrers : Page
  {
    protected GridView grid;
    protected Button cmdAdd;
    protected SqlDataSource SqlReferrers;

    private List<Referrer> _referrers = Referrer.FindAll();

    protected void Page_PreRender(object sender, EventArgs e)
    {
      grid.DataSource = _referrers;
      grid.DataBind();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
      SessionVariable.EnsurePermission(Permission.ManageReferrers);
      Pos.Shared.UtilWeb.RegisterJavascriptVariable(this, "_settings", new { RefDisplayWelcome = Pos.Shared.Settings.Current.RefDisplayWelcome });
    }

    protected void cmdAdd_Click(object sender, EventArgs e)
    {
      Referrer referrer = new Referrer();
      referrer.Save();
      _referrers = Referrer.FindAll();
      // A new referrer is saved blank, and the last row of the reloaded list is then put into edit
      // mode so it can be filled in.
      grid.EditIndex = _referrers.Count - 1;
    }

    protected void grid_RowEditing(object sender, GridViewEditEventArgs e)
    {
      grid.EditIndex = e.NewEditIndex;
    }

    protected void grid_RowUpdating(object sender, GridViewUpdateEventArgs e)
    {
      // The grid's row index is used directly as an index into the list loaded for this request.
      Referrer referrer = _referrers[e.RowIndex];
      referrer.Code = e.NewValues["Code"]?.ToString();
      referrer.Name = e.NewValues["Name"]?.ToString();
      referrer.Save();
      grid.EditIndex = -1;
    }

    protected void grid_RowDeleting(object sender, GridViewDeleteEventArgs e)
    {
      Referrer referrer = _referrers[e.RowIndex];
      referrer.Delete();
      _referrers = Referrer.FindAll();
    }
  }
}
