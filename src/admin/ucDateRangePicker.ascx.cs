/*
 * User control for report filters. On first load it fills optional category and brand drop-downs
 * from the query string, and on every load it builds a title from the selected names and the date
 * range. Pages turn the filters on with FilterByCategory and FilterByBrand before load and read
 * the title with GetTitle. The static helpers read the same query values.
 */
using Oblelor;
using Oblelor.Admin.Api.Reports;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite.Admin
{
    public partial class ucDateRangePicker : System.Web.UI.UserControl
    {
        IDatabase Db = GlobalDb.DefaultNotNull;
        public bool FilterByCategory = false;
        public bool FilterByBrand = false;
        private string _title = "";
        private const string QueryStringFilterByCategory = "idCats";

        protected void Page_Load(object sender, EventArgs e)
        {
            // A hidden control builds nothing, and its title stays empty.
            if (!Visible) return;

            if (!IsPostBack)
            {
                if (FilterByCategory)
                {
                    divFilterByCategory.Visible = true;
                    lstCategories.Items.Add("");
                    var selected = GetIdCategory(Request);
                    // Value "-1" stands for products without a category. Selections come from the
                    // comma-separated idCats value, so "3,-1" selects category 3 and this item.
                    lstCategories.Items.Add(new ListItem("Sans catégorie", "-1") { Selected = selected.Contains(-1) });
                    foreach (var cat in Db.Categories.FindByType(CategoryType.Daily).OrderBy(c => c.GetTitleFull()))
                    {
                        var sel = selected.Contains(cat.Id);
                        lstCategories.Items.Add(new ListItem(cat.GetTitleFull(), cat.Id.ToString()) { Selected = sel });
                        if (sel)
                        {
                            // Titles of the selected categories are joined without a separator.
                            _title += cat.Title;
                        }
                    }
                }

                if (FilterByBrand)
                {
                    divFilterBrandOrSupplier.Visible = true;
                    // Placeholder with value "_". A missing or non-numeric idBrand uses the
                    // default 0, which matches no brand.
                    lstBrands.Items.Add(new ListItem("-", "_"));
                    var selectedBrand = Util.StrToInt(Request.QueryString["idBrand"], 0);
                    foreach (var cat in Db.Categories.GetManufacturersOrSuppliers()
                        .OrderBy(c => c.Title))
                    {
                        lstBrands.Items.Add(new ListItem(cat.GetTitleWithSupplierTag(), cat.Id.ToString()));
                        if (cat.Id == selectedBrand)
                        {
                            lstBrands.SelectedIndex = lstBrands.Items.Count - 1;
                            _title += cat.Title;
                        }
                    }
                }
            }
            // Also runs on postbacks, where the filter names are not added again, so the title
            // then holds only the date range.
            AdminReportUtil.GetDateFromTo(Context, out var from, out var to, AdminReportDefaultTimeFrame.ThisMonth, true);
            _title = _title + " du " + Util.ToString(from) + " au " + Util.ToString(to);
        }

        public string GetTitle()
        {
            return _title;
        }
        public static HashSet<int> GetIdCategory(HttpRequest request)
        {
            return Util.ParseHash(request.QueryString[QueryStringFilterByCategory], ",");
        }
        public HashSet<int> CategoriesSelected => GetIdCategory(HttpContext.Current.Request);
        public static int GetIdBrand(HttpRequest request)
        {
            // Query string lookup ignores case, so this reads the same value as "idBrand" in
            // Page_Load.
            return Util.StrToInt(request.QueryString["IdBrand"], 0);
        }
    }
}
