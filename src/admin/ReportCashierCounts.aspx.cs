/*
 * Sales report page that fills the store picker and passes the cashier counts found for the
 * requested date range to client script as the _cashierCounts variable. All of this runs on every
 * load, postbacks included.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace WebSite.Admin
{
    public partial class ReportCashierCounts : System.Web.UI.Page
    {
        protected DropDownList lstStore;
        protected ucDateRangePicker ucDateRangePicker;

        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Pos.Shared.Permission.ReportSales);
            // The store picker is shown only when more than one store exists.
            this.lstStore.Visible = Pos.Shared.DatabaseInterface.IsMultipleStore;

            foreach (Oblelor.Store store in Pos.Shared.DatabaseInterface.StoresWithAccess)
            {
                this.lstStore.Items.Add(new ListItem(store.Name, store.Id.ToString()));
            }

            // With several stores, a blank entry with value "0" goes first for the no-store
            // choice. With one store, that store is selected.
            if (this.lstStore.Items.Count > 1)
            {

                this.lstStore.Items.Insert(0, new ListItem("", "0"));

            }
            else
            {
                this.lstStore.SelectedIndex = 0;
            }

            // The "store" query value then decides the selection, overriding the defaults set
            // above.
            this.lstStore.SelectedValue = Request.QueryString["store"];

            DateTime from;
            DateTime To;
            AdminReportUtil.GetDateFromTo(Context, out from, out To, Oblelor.Admin.Api.Reports.AdminReportDefaultTimeFrame.Today);
            Pos.Shared.UtilWeb.RegisterJavascriptVariable(this, "_cashierCounts", Pos.Shared.CashierCounts.FindByDate(from, To));
        }

    }
}
