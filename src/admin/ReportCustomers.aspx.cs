/*
 * Prepares a customers report page. It checks the SALES permission and passes a product filter to
 * the page script from idProduct or a comma-separated idProducts list. When both are given,
 * _filterProduct is registered twice. The second time uses the titles joined by commas. It also
 * passes whether points are enabled.
 */
using Oblelor.Admin.Api.Reports;
using Pos.Shared;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebSite.Model;

namespace WebSite.Admin
{
    public partial class ReportCustomers : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.SALES);

            var idProduct = Util.StrToInt(Request.QueryString["idProduct"]);
            var product = Product.Cache(idProduct);
            if (product != null)
                Pos.Shared.UtilWeb.RegisterJavascriptVariable(this, "_filterProduct", product.TitleFull);


            // Ids with no cached product are dropped.
            var products = Util.ParseHash(Request.QueryString["idProducts"], ",").Select(id => Product.Cache(id)).Where(p => p != null);
            if (products.Any())
                UtilWeb.RegisterJavascriptVariable(this, "_filterProduct", string.Join(",", products.Select(p => p.Title)));


            UtilWeb.RegisterJavascriptVariable(this, "_IsPointEnable", Settings.Current.EnablePoints);
        }
    }
}
