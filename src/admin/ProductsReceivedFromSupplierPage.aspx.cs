/*
 * Admin page that requires the inventory report permission. On first load it builds the page title
 * from the selected brand and the requested date range.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Pos.Shared;
using Oblelor.Admin.Api.Reports;
using Oblelor;
using Newtonsoft.Json;
using Oblelor.Api;
using System.Data.SqlClient;
using System.Web.Routing;

namespace WebSite.Admin
{
    public partial class ProductsReceivedFromSupplierPage : AdminPage
    {
        protected ucDateRangePicker ucDateRangePicker;

        private string _title = "Product commander ";
        
        protected void Page_Load(object sender, EventArgs e)
        {
            EnsurePermission(Permission.ReportInventory);

            if (IsPostBack == false)
            {
                int idBrand = Util.StrToInt(Request.QueryString["idBrand"], 0);
                // Only brands or suppliers that are active or of Brand type are considered. The
                // one whose Id equals idBrand appends its title. With no match or no idBrand, the
                // title keeps only its base text.
                foreach (var brand in Db.Categories.GetManufacturersOrSuppliers().OrderBy(x => x.Title))
                {
                    if (brand.Active || brand.Type == CategoryType.Brand) // Fom maintenance screen, user can disable a supplier
                    {
                        if (brand.Id == idBrand)
                        {
                            _title += brand.Title;
                        }
                    }
                }

                DateTime from, To;
                AdminReportUtil.GetDateFromTo(Context, out from, out To, AdminReportDefaultTimeFrame.Today);

                // The title shows the day before To as the last day of the range. The same date
                // defaulting as the report handler is used, with today as the fallback.
                _title += " du " + Util.ToString(from) + " au " + Util.ToString(To.AddDays(-1));

                Title = _title;
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {

        }
    }
}
