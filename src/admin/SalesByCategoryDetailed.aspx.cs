/*
 * Detailed sales-by-category page. It fills the store picker, publishes every custom field to
 * client script as _customFields, and sets the title from the date range picker just before
 * rendering.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Oblelor;
using Oblelor.Admin.Api.Reports;
using Pos.Shared;
using WebSite.Models;

namespace WebSite.Admin
{
    public partial class SalesByCategoryDetailed : AdminPage
    {
        protected DropDownList lstStore;
        protected ucDateRangePicker ucDateRangePicker;

        private readonly IDatabase _db = GlobalDb.DefaultNotNull;

        protected void Page_Load(object sender, EventArgs e)
        {
            EnsurePermission(Permission.ReportSalesByCategory);

            // The store picker is filled only when the markup declares it. A blank "0" entry is
            // added first when there are several stores.
            if (this.lstStore != null)
            {
                this.lstStore.Visible = DatabaseInterface.IsMultipleStore;

                foreach (var store in Pos.Shared.DatabaseInterface.StoresWithAccess)
                {
                    this.lstStore.Items.Add(new ListItem(store.Name, store.Id.ToString()));
                }

                if (this.lstStore.Items.Count > 1)
                {
                    this.lstStore.Items.Insert(0, new ListItem("", "0"));
                }
                else
                {
                    this.lstStore.SelectedIndex = 0;
                }

                // The "store" query value overrides the default selection.
                this.lstStore.SelectedValue = Request.QueryString["store"];
            }

            // All attributes are published through ToMini(false, null), so the script receives
            // only their short form.
            UtilWeb.RegisterJavascriptVariable(this, "_customFields", this._db.Attributs.Find().Select(a => a.ToMini(false, null)));

        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Done in PreRender so the title uses the picker's state after load and event
            // handling.
            this.Page.Title = "Vente " + ucDateRangePicker.GetTitle();
        }


    }
}
