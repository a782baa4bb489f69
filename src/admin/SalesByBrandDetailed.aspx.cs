/*
 * Page hosting the detailed sales-by-brand report. It sets the title from the requested date range
 * and fills the store filter with the stores the user may access. Tax1 and Tax2 translations are
 * registered on the page in PreRender.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Pos.Admin;
using Oblelor.Api;
using Oblelor.Admin.Api.Reports;

namespace WebSite.Admin
{
    public partial class SalesByBrandDetailed : System.Web.UI.Page
    {
        string _title = "Vente ";

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                DateTime from, to;
                AdminReportUtil.GetDateFromTo(this.Context, out from, out to);
                // The title shows to minus one day, so a to of the 8th is displayed as the 7th.
                _title += " du " + Pos.Shared.Util.ToString(from) + " au " + Pos.Shared.Util.ToString(to.AddDays(-1));
                Title = _title;
            }

            if (lstStore != null)
            {
                lstStore.Visible = Pos.Shared.DatabaseInterface.IsMultipleStore;
                foreach (var store in Pos.Shared.DatabaseInterface.StoresWithAccess)
                {
                    lstStore.Items.Add(new ListItem(store.Name, store.Id.ToString()));
                }

                // With several stores, a blank entry valued 0 is put first; with a single store,
                // that store is selected.
                if (lstStore.Items.Count > 1)
                    lstStore.Items.Insert(0, new ListItem("", "0"));
                else lstStore.SelectedIndex = 0; // Il ne peut y voir que son magasin

                // The store from the query string is selected last, overriding the defaults set
                // above.
                lstStore.SelectedValue = Request.QueryString["store"];
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            Pos.Shared.Translation.AddToPage(this.Page, "Tax1");
            Pos.Shared.Translation.AddToPage(this.Page, "Tax2");
        }
    }
}
