using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using Oblelor;
using Pos.Shared;

namespace WebSite
{
    /// <summary>The public master page (fr/MP.Master): the category menu and the user's messages.</summary>
    public class MP : MasterPage
    {
        /// <summary>The home page's message in the current language (settings _HomePageMessageFr/En).</summary>
        public static string HomePageMessage => Translation.IsFrench ? Settings.Current.HomePageMessageFr : Settings.Current.HomePageMessageEn;

        /// <summary>
        /// Appends the product categories under parent as a list of links, opening the branch of the
        /// selected category; with a listing, each link keeps its filters. Returns how many it listed.
        /// </summary>
        public static int AddCategoriesToMenu(StringBuilder sb, int level, Category parent, Category selected, ProductListing listing = null)
        {
            var children = parent == null ? new Category[0] : parent.GetChildren().Where(c => c.Type == CategoryType.Category).ToArray();
            if (children.Length == 0)
            {
                return 0;
            }
            sb.Append($"<ul class=\"menu-level-{level}\">");
            foreach (var category in children)
            {
                var isSelected = selected != null && selected.Id == category.Id;
                var url = listing == null ? category.GetUrl() : listing.ToUrlWithCategory(category.Id, out _);
                sb.Append($"<li class=\"category-{category.Id}{(isSelected ? " active" : "")}\"><a href=\"{HttpUtility.HtmlAttributeEncode(url)}\">{HttpUtility.HtmlEncode(category.Title)}</a>");
                if (selected != null && (isSelected || selected.IdCategoryParents.Contains(category.Id)))
                {
                    AddCategoriesToMenu(sb, level + 1, category, selected, listing);
                }
                sb.Append("</li>");
            }
            sb.Append("</ul>");
            return children.Length;
        }

        /// <summary>The menu of the categories under the root.</summary>
        protected string CategoryMenu
        {
            get
            {
                var sb = new StringBuilder();
                AddCategoriesToMenu(sb, 0, GlobalDb.DefaultNotNull.Categories.GetRoot(), null);
                return sb.ToString();
            }
        }
    }
}
