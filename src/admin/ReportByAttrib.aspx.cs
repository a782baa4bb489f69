/*
 * Builds a report of bar charts that compare units sold with stock for each value of one product
 * attribute, chosen through the query string. Page_Load sums sales over a date range and keeps
 * only products that have a value for that attribute. When the matching checkboxes are on, it tags
 * each line with its brand, category and store. Iterate nests the lines into store, brand and
 * category groups and writes one Google Charts script per category group, with one row per
 * attribute value. It runs twice so that every chart uses the largest value as its horizontal axis
 * maximum. The markup ends up in Result.
 */
using Oblelor;
using Oblelor.Admin.Api.Reports;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebSite;
using WebSite.Model;

namespace WebSite.Admin
{
    public partial class ReportByAttrib : AdminPage
    {
        /// <summary>
        /// One sales total for a product, with the attribute value ids it carries and its grouping
        /// keys; a key left unset stays null or 0, so those lines fall into a single group.
        /// </summary>
        private class ProductBrandCategoryQty
        {
            public Product P;
            public string Brand;
            public string Category;
            public decimal Qty;
            public HashSet<ushort> AttribsSet;
            public int IdStore;
        }
        /// <summary>
        /// Every product that has the chosen attribute set; Iterate sums stock from it, so products
        /// with no sales in the range still count toward inventory.
        /// </summary>
        IEnumerable<Product> _allProductWithAttrib;
        /// <summary>
        /// Chart markup built by Page_Load; it stays null when no usable attribute is chosen.
        /// </summary>
        public string Result;
        private IDatabase _db = GlobalDb.DefaultNotNull;
        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.REPORT_BY_ATTRIB);
            foreach (var attrib in _db.Attributs.Find())
            {
                lstAttrib1.Items.Add(new ListItem(attrib.ToString(), attrib.Id.ToString()));
            }


            chkGroupByStore.Visible = DatabaseInterface.IsMultipleStore;

            var idAttrib = Util.StrToInt(Request.QueryString["attrib1"]);
            var att = _db.Attributs.Cache(idAttrib);
            // With no chosen attribute the page returns here, showing only the filled attribute
            // list and no report.
            if (idAttrib == 0 || att == null)
                return;

            Product.AllWebSite();
            _allProductWithAttrib = Product.FindAll()
                .Where(p => p.IsAttributSet(att))
                .ToArray();


            lstAttrib1.SelectedValue = idAttrib.ToString();
            chkGroupByStore.Checked = Util.StrToBool(Request.QueryString["group-by-store"]);
            chkGroupByBrand.Checked = Util.StrToBool(Request.QueryString["group-by-brand"]);
            chkGroupByProductType.Checked = Util.StrToBool(Request.QueryString["group-by-category"]);

            DateTime dtStart, dtEnd;
            AdminReportUtil.GetDateFromTo(Context, out dtStart, out dtEnd, AdminReportDefaultTimeFrame.LastYearAndCurrent, true);

            var lst = new List<ProductBrandCategoryQty>();
            int? firstStore = null;
            bool? multipleStoreReport = null;
            // Each item is a sales total for one product, and for one store as well when IdStore
            // is used.
            foreach (var item in SaleStats.GetTotalStatsBetween(dtStart, dtEnd))
            {

                var p = Product.Cache(item.IdProduct);
                // Sales of products with no value for the attribute are skipped, as are ids with
                // no cached product.
                var attrValues = p?.GetAttribValuesComplete(att);
                if (attrValues == null || attrValues.Count == 0)
                    continue;

                var l = new ProductBrandCategoryQty();
                l.P = p;
                l.AttribsSet = attrValues;

                if (chkGroupByBrand.Checked)
                    l.Brand = l.P.CategoryBrandStr;

                l.Qty = item.Qty;

                if (chkGroupByProductType.Checked)
                    l.Category = Db.Categories.Get(l.P.IdCategoryDefault)?.GetTitleFull();

                if (chkGroupByStore.Checked)
                {

                    l.IdStore = item.IdStore;

                    // The else pairs with the inner if, so the flag becomes true only at the first
                    // line whose store differs from the first store seen. For example, stores 3,
                    // 3, 5 give firstStore 3 and then true at 5, and later lines skip the check.
                    if (multipleStoreReport == null)
                        if (firstStore == null)
                            firstStore = item.IdStore;
                        else if (item.IdStore != firstStore.Value)
                            multipleStoreReport = true;
                }

                lst.Add(l);


            }

            // With store grouping off every IdStore stays 0, so all lines form one group; groups
            // are ordered by store name.
            var groupByStore = lst.GroupBy(s => s.IdStore, s => s).OrderBy(s => Db.Stores.GetStoreName(s.Key));


            var sb = new StringBuilder();

            // The first pass only finds the largest sold or stock value across all rows. Its
            // markup is cleared, and the second pass renders again, starting from that maximum, so
            // every chart shares one scale.
            var maxValue = Iterate(sb, groupByStore, multipleStoreReport, att);
            sb.Clear();
            Iterate(sb, groupByStore, multipleStoreReport, att, maxValue);


            Result = sb.ToString();


        }


        private decimal Iterate(StringBuilder sb, IEnumerable<IGrouping<int, ProductBrandCategoryQty>> groupByStore, bool? multipleStoreReport, Attribut att, decimal maxValue = 0)
        {


            // Restarts at 0 on each pass, so the div ids and drawChart function names run chart1,
            // chart2 and so on in the same order on both passes.
            int id = 0;


            foreach (var lst in groupByStore)
            {

                // A store heading is written only after Page_Load saw at least two different
                // stores.
                if (multipleStoreReport == true)
                    sb.Append("<h1 class='store-name'>" + HttpUtility.HtmlEncode(Db.Stores.GetStoreName(lst.Key)) + "</h1>");



                var firstBrand = lst.First().Brand;
                // A brand heading is shown only when the store group holds more than one brand;
                // with brand grouping off every Brand is null, so there is no heading.
                var displayBrand = lst.Any(l => l.Brand != firstBrand);

                var groupByBrand = lst.GroupBy(l => l.Brand, l => l).OrderBy(l => l.Key);
                foreach (var kv in groupByBrand)
                {
                    sb.Append("<div class='div-brand'>");



                    if (displayBrand)
                    {
                        sb.Append("<h2 class='brand-name'>" + HttpUtility.HtmlEncode(kv.Key) + "</h2>");
                    }

                    var firstCat = kv.First().Category;
                    var displayCat = kv.Any(l => l.Category != firstCat);


                    var groupByCategory = kv.GroupBy(l => l.Category, l => l);
                    foreach (var cat in groupByCategory.OrderBy(l => l.Key))
                    {
                        sb.Append("<div class='div-cat'>");
                        // The group's category filters the stock, whether its heading is shown or not.
                        int idCategory = cat.First().P.IdCategoryDefault;
                        if (displayCat)
                        {
                            sb.Append("<h3 class='brand-name'>" + HttpUtility.HtmlEncode(cat.Key) + "</h3>");
                        }

                        // The pre-increment makes the first chart id 1, and the script below
                        // registers drawChart with that same number.
                        sb.Append(string.Format("<div id='chart{0}'></div>", ++id));
                        sb.Append(string.Format(


                          @" <script type='text/javascript'>
      google.charts.setOnLoadCallback(drawChart{0});
      function drawChart{1}() {{
        var data = google.visualization.arrayToDataTable([
          ['{2}', 'Nombre vendu', 'Inventaire'],", id, id, Util.EspaceSingleQuote(att.Name)));

                        // Counts the rows written, so a comma goes before every row except the
                        // first.
                        var first = 0;
                        foreach (var attributValue in att.ValuesSorted)
                        {
                            // A product that carries several values of the attribute adds its
                            // quantity to each of those rows.
                            var tmpLst = cat.Where(a => a.AttribsSet.Contains(attributValue.Id)).ToArray();

                            var val = tmpLst.Sum(a => a.Qty);
                            maxValue = Math.Max(maxValue, val);

                            // Stock is taken from the full product list and narrowed to this
                            // group's brand and category only when those groupings are on.
                            IEnumerable<Product> maybe = _allProductWithAttrib;
                            if (chkGroupByBrand.Checked)
                                maybe = maybe.Where(p => p.CategoryBrandStr == kv.Key);
                            if (chkGroupByProductType.Checked)
                                maybe = maybe.Where(p => p.IdCategoryDefault == idCategory);
                            maybe = maybe.Where(p => p.IsAttributSetWithInherit(att, attributValue.Id));
                            // When grouping by store, only the stock of this group's store is
                            // summed; otherwise each product's total stock is summed.
                            var inventory = maybe.Sum(p => chkGroupByStore.Checked ? p.GetInventoryForStore(lst.Key).InStock : p.InStock);
                            maxValue = Math.Max(maxValue, inventory);



                            // Values with neither sales nor stock get no row.
                            if (tmpLst.Any() || inventory != 0)
                            {
                                if (first++ != 0)
                                    sb.Append(',');

                                // Negative totals are written as 0, although maxValue above was
                                // taken from the unclamped values.
                                sb.Append(string.Format("['{0}',{1},{2}]", Util.EspaceSingleQuote(attributValue.Title), Math.Max(0, val), Math.Max(0, inventory)));
                            }
                        }
                        // Each row takes 30 pixels plus 80 for the chart frame; hAxis maxValue is
                        // the shared maximum, so bars compare across charts.
                        sb.Append(string.Format(

                @"]);
		var chartAreaHeight = data.getNumberOfRows() * 30;
		var chartHeight = chartAreaHeight + 80;
		var options = {{height: chartHeight,legend: {{ position: 'none' }},chartArea: {{height: chartAreaHeight, left:200}},						
hAxis: {{ maxValue:{0} }}
      }};

	  var chart = new google.visualization.BarChart(document.getElementById('chart{1}'));
   	 chart.draw(data,options);
      }}
    </script>", maxValue, id));

                        sb.Append("</div>");
                    }
                    sb.Append("</div>");

                }
            }


            // Only the first pass uses this value; the second pass returns the same maximum again.
            return maxValue;
        }
    }

}
