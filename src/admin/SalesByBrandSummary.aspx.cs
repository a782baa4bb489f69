/*
 * Sales-by-category summary page. It checks permission and sets a title with the date range on
 * first load, then fills the store picker on every load.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Pos.Shared;
using Oblelor.Admin.Api.Reports;
using Oblelor;

namespace WebSite.Admin
{
    public partial class SalesByBrandSummary : AdminPage
    {
        protected DropDownList lstStore;
        protected ucDateRangePicker ucDateRangePicker;

        private string _title = "Vente ";

        protected void Page_Load(object sender, EventArgs e)
        {
            EnsurePermission(Permission.ReportSalesByCategory);

            if (IsPostBack == false)
            {
                DateTime from, To;
                AdminReportUtil.GetDateFromTo(Context, out from, out To, AdminReportDefaultTimeFrame.Today);

                // The title shows the day before To as the last day of the range.
                _title += " du " + Util.ToString(from) + " au " + Util.ToString(To.AddDays(-1));

                Title = _title;
            }

            // The store picker is touched only when the markup declares it, because otherwise the
            // field stays null.
            if (this.lstStore != null)
            {
                this.lstStore.Visible = DatabaseInterface.IsMultipleStore;

                foreach (var store in Pos.Shared.DatabaseInterface.StoresWithAccess)
                {
                    this.lstStore.Items.Add(new ListItem(store.Name, store.Id.ToString()));
                }

                // Several stores get a blank "0" entry first. A single store is selected directly.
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

        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
        
        }


    }
}
