using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Oblelor;
using Oblelor.Database;

namespace Pos.Shared
{
    /// <summary>A permanent redirection of the URLs that start with Prefix (table CustomRedirects).</summary>
    public class CustomRedirect : StandardObject
    {
        private static readonly DatabaseWithNotification<CustomRedirect> _table = new DatabaseWithNotification<CustomRedirect>("CustomRedirects", null);
        private static List<CustomRedirect> _cache;

        public string Prefix { get; set; }
        public string Redirect { get; set; }

        /// <summary>The redirections, read once from the database.</summary>
        public static List<CustomRedirect> AllCache() => _cache ?? (_cache = _table.Find());

        /// <summary>Saves the redirection; the site answers it from the next request.</summary>
        public void Save()
        {
            _table.Upsert(this);
            _cache = null;
        }

        public static void Delete(int id)
        {
            _table.Delete(id);
            _cache = null;
        }

        /// <summary>The redirections as the admin's list shows them, each with its delete link (admin/AjaxRedirectManager.ashx).</summary>
        public static string RenderHtml()
        {
            var sb = new StringBuilder("<table class=\"redirects\"><tr><th>Adresse</th><th>Redirigée vers</th><th></th></tr>");
            foreach (var r in AllCache().OrderBy(r => r.Prefix))
            {
                sb.AppendFormat("<tr><td>{0}</td><td>{1}</td><td><a class=\"delete\" href=\"/admin/AjaxRedirectManager.ashx?action=delete&amp;id={2}\" data-id=\"{2}\">Effacer</a></td></tr>",
                    HttpUtility.HtmlEncode(r.Prefix), HttpUtility.HtmlEncode(r.Redirect), r.Id);
            }
            return sb.Append("</table>").ToString();
        }
    }
}
