using System.Collections.Generic;
using System.Linq;
using System.Web;
using Oblelor.Database;

namespace Oblelor.Products
{
    public static class ProductSpecification
    {
        /// <summary>What the customer specified for a line, as "name: value" in HTML; null for nothing.</summary>
        public static List<string> SpecificationsToHtml(Dictionary<int, string> specifications, DatabaseSpecification database)
        {
            if (specifications == null || specifications.Count == 0)
            {
                return null;
            }
            return specifications.Select(s => HttpUtility.HtmlEncode((database.Cache(s.Key)?.Name ?? "#" + s.Key) + ": " + s.Value)).ToList();
        }
    }
}
