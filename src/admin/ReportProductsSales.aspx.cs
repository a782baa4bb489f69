/*
 * Sales-by-product report page. It keeps the product code list in the _ReportProducts setting,
 * loading it on first view and saving it on click. It also supplies two markup fragments that must
 * line up: the table headers for each store and the matching client-side column definitions.
 */
using System;
using System.Linq;
using System.Text;
using Oblelor.Admin.Api.Reports;
using Pos.Shared;
using Oblelor;
using System.Data.SqlClient;
using WebSite.Models;
using System.Web.UI.WebControls;
using Oblelor.Api;
using WebSite;

namespace WebSite.Admin
{
    public partial class ReportProductsSales : AdminPage
    {
        protected ucDateRangePicker ucDateRangePicker;
        protected TextBox txtCodes;
        protected Button cmdSave;

        protected void Page_Load(object sender, EventArgs e)
        {
            EnsurePermission(Permission.ReportSales);
            if (!IsPostBack)
            {
                // Loaded only on first view, so a posted edit is not overwritten before
                // cmdSave_Click saves it.
                txtCodes.Text = Settings.Current.Get("_ReportProducts", null);
            }
        }

        protected string StoresHeader 
        { 
            get
            {
                System.Text.StringBuilder bld = new StringBuilder();
                // Per-store quantity and sales headers appear only when more than one store is
                // accessible. The two total headers are always added.
                if (Pos.Shared.DatabaseInterface.StoresWithAccess.Count() > 1)
                {
                    foreach (Oblelor.Store store in Pos.Shared.DatabaseInterface.StoresWithAccess)
                    {
                        bld.AppendFormat("<th>Qté {0}</th>", store.Name);
                        bld.AppendFormat("<th>Vente {0}</th>", store.Name);
                    }
                }
                bld.Append("<th>Qté Total</th>");
                bld.Append("<th>Vente Total</th>");

                return bld.ToString();
            }
        }

        protected string StoresDataColumnRender
        {
            get
            {
                System.Text.StringBuilder bld = new StringBuilder();
                int storeCount = Pos.Shared.DatabaseInterface.StoresWithAccess.Count();
                if (storeCount > 1)
                {
                    // Store columns start at index 4, and each store takes two. With two stores,
                    // the targets are 4 and 5, then 6 and 7. Every entry begins with a comma, so
                    // the result appends to a list that already exists in the markup.
                    int count = 3;
                    for (int i=0; i<storeCount; i++)
                    {
                        bld.AppendFormat(",\r\n            {{ aTargets: [{0}], sClass: 'alignRight' }}", ++count);

                        // The sales column of each store formats its value through
                        // FormatPropAmount, passing the column's own index.
                        bld.AppendFormat(",\r\n            {{ aTargets: [{0}], sClass:'alignRight', mData: function (source, type, val) {{ return FormatPropAmount(source, type, val, {0}); }} }}", ++count);
                    }
                }

                return bld.ToString();
            }
        }

        protected void cmdSave_Click(object sender, EventArgs e)
        {
            Settings.Current.Update("_ReportProducts", txtCodes.Text);
        }
    }
}
