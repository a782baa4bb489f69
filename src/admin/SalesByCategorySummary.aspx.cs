/*
 * Page hosting the sales-by-category summary. It requires the SalesReport permission, sets the
 * title from the requested date range, and fills the store filter with the stores the user may
 * access.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Routing;
using Pos.Shared;
using Oblelor.Api;
using Oblelor.Admin.Api.Reports;

namespace WebSite.Admin
{
    public partial class SalesByCategorySummary : AdminPage
    {
        string _title = "Vente ";

        protected void Page_Load(object sender, EventArgs e)
        {
            EnsurePermission(Pos.Shared.Permission.SalesReport);

            if (!IsPostBack)
            {
                DateTime from, to;
                AdminReportUtil.GetDateFromTo(this.Context, out from, out to);
                // The title shows to minus one day, the same end date the summary handler passes
                // to ComputeReport.
                _title += " du " + Pos.Shared.Util.ToString(from) + " au " + Pos.Shared.Util.ToString(to.AddDays(-1));
                Title = _title;
            }

            if (lstStore != null)
            {
                BindListOfStores();
            }
        }

        /// <summary>
        /// Runs on every load, postbacks included. With several stores, a blank item valued 0
        /// stands for all stores; a single store is preselected. The store from the query string is
        /// applied last and wins.
        /// </summary>
        private void BindListOfStores()
        {
            lstStore.Visible = Pos.Shared.DatabaseInterface.IsMultipleStore;
            foreach (var store in Pos.Shared.DatabaseInterface.StoresWithAccess)
            {
                lstStore.Items.Add(new ListItem(store.Name, store.Id.ToString()));
            }

            if (lstStore.Items.Count > 1)
                lstStore.Items.Insert(0, new ListItem("", "0"));
            else lstStore.SelectedIndex = 0; // Il ne peut y voir que son magasin

            lstStore.SelectedValue = Request.QueryString["store"];
        }
    }
}
