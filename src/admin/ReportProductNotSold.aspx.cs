/*
 * Product-not-sold report page. On first load it fills the store picker with the stores the user
 * can access, or hides it when there is only one store. Users without access to all stores are
 * held to one accessible store, named in the idStore query value.
 */
using System;
using Pos.Shared;
using Oblelor.Admin.Api.Reports;
using Oblelor;

namespace WebSite.Admin
{

    public partial class ReportProductNotSold : AdminPage
    {
        protected System.Web.UI.HtmlControls.HtmlSelect lstStore;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.EnsurePermission(Permission.ReportProduct);
            if (!IsPostBack)
            {
                if (DatabaseInterface.IsMultipleStore)
                {
                    if (!SessionVariable.HasAccessToAllStores)
                    {
                        // Only restricted users lose the items already in the list, so they see
                        // just their own stores. Users with full access keep those items and get
                        // the stores appended.
                        this.lstStore.Items.Clear();
                    }

                    foreach (Store store in Pos.Shared.DatabaseInterface.StoresWithAccess)
                    {
                        this.lstStore.Items.Add(new System.Web.UI.WebControls.ListItem(store.Name, store.Id.ToString()));
                    }

                    if (!SessionVariable.HasAccessToAllStores)
                    {
                        int idStore = Util.StrToInt(Request.QueryString["idStore"], 0);
                        if (idStore == 0)
                        {
                            // With no idStore, the page reloads on the first accessible store.
                            // Response.Redirect(string) ends the response, so the access check
                            // below always has a store id.
                            Response.Redirect("ReportProductNotSold.aspx?idStore=" + this.lstStore.Items[0].Value);
                        }

                        // An idStore outside the user's access shows an error and stops the load.
                        if (!SessionVariable.HasAccess(idStore))
                        {
                            UserMessage.AddMessage(MsgCategory.Error, "Vous n'avez pas accès au magasin " + Db.Stores.GetStoreName(idStore), null);
                            return;
                        }
                    }
                }
                else
                {
                    this.lstStore.Visible = false;
                }
            }
        }


    }
}
