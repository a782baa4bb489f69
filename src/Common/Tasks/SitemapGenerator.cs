using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Oblelor;
using Pos.Shared;
using WebSite;

namespace Common.Tasks
{
    /// <summary>The site map that the search engines read (/sitemap.xml at the site's root).</summary>
    public static class SitemapGenerator
    {
        /// <summary>Writes /sitemap.xml anew: the home page, the categories shown online and the products of the web site.</summary>
        public static void UpdateSiteMaps()
        {
            XNamespace ns = "http://www.sitemaps.org/schemas/sitemap/0.9";
            var urls = new[] { "/" }
                .Concat(GlobalDb.DefaultNotNull.Categories.FindByType(CategoryType.Category).Where(c => c.IsVisibleOnline && !c.IsDeleted).Select(c => c.GetUrl()))
                .Concat(Product.AllWebSite().Select(p => p.GetUrl()))
                .Where(url => !string.IsNullOrEmpty(url))
                .Distinct();
            var map = new XDocument(new XElement(ns + "urlset", urls.Select(url => new XElement(ns + "url", new XElement(ns + "loc", UtilUrl.ToAbsoluteUrl(url))))));
            map.Save(Path.Combine(HttpRuntime.AppDomainAppPath, "sitemap.xml"));
        }
    }
}
