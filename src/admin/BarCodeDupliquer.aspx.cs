/*
 * Page that lists active products sharing the same barcode, code or title, chosen by the "by"
 * query value. The Data property writes its HTML straight to the response while the markup
 * evaluates it.
 */
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace WebSite.Admin
{
    public partial class BarCodeDupliquer : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Requires the ProductAdd permission.
            EnsurePermission(Pos.Shared.Permission.ProductAdd);
        }

        protected string Data
        {
            get
            {
                // Only active products are compared.
                var products = Product.FindAll(false).Where(p => p.Active);

                IEnumerable<IGrouping<String, Product>> q;
                // "by=code" groups by code and "by=title" by title; any other value, or none,
                // groups by barcode. Blank keys are left out and case is ignored under the current
                // culture, so "abc" and "ABC" fall into one group.
                if (Request.QueryString["by"] == "code")
                {
                    q = products.Where(c => !String.IsNullOrWhiteSpace(c.Code)).GroupBy(c => c.Code, StringComparer.CurrentCultureIgnoreCase).Where(g => g.Count() > 1); // duplicates
                }
                else if (Request.QueryString["by"] == "title")
                {
                    // A title group is kept only when it has two to four products, so a title
                    // shared by five or more products is not listed.
                    q = products.Where(c => !String.IsNullOrWhiteSpace(c.Title)).GroupBy(c => c.Title, StringComparer.CurrentCultureIgnoreCase).Where(g => g.Count() > 1 && g.Count() < 5); // duplicates
                }
                else
                {
                    q = products.Where(c => !String.IsNullOrWhiteSpace(c.BarCode)).GroupBy(c => c.BarCode, StringComparer.CurrentCultureIgnoreCase).Where(g => g.Count() > 1);// duplicates
                }

                foreach (var g in q)
                {
                    if (Request.QueryString["by"] == "code")
                    {
                        Response.Write(String.Format("<h2>Code: {0}</h2>", g.Key));
                    }
                    else if (Request.QueryString["by"] == "title")
                    {
                        Response.Write(String.Format("<h2>Titre: {0}</h2>", g.Key));
                    }
                    else
                    {
                        Response.Write(String.Format("<h2>Code à barre: {0}</h2>", g.Key));
                    }
                    Response.Write("<table class=grouping><tr>");
                    foreach (var c in g)
                    {
                        Response.Write(String.Format("<td class=border>#{0}<br>{1}<br>{2}<br>Code: {3}<br>Barcode: {4}<br>Prix: {5:c}<br>Manufacturier: {6}<br>Cat: {7}<br>Inventaire:{8}</td>", c.Id, c.Title, c.TitleEn, c.Code, c.BarCode, c.Price, c.CategoryBrandStr, c.IdCategoryDefault, c.InStock));
                    }
                    Response.Write("<td>");
                    Response.Write("</tr></table>");
                }
                // Returns null, so the markup expression adds nothing; the output has already been
                // written to the response.
                return null;
            }
        }
    }
}
