using System.Collections.Generic;
using Oblelor;
using WebSite;

namespace Pos.Shared
{
    /// <summary>A category of products, a brand or a supplier (table category); the root is #1.</summary>
    public class Category : StandardObject
    {
        public string TitleFr { get; set; }
        public string TitleEn { get; set; }
        public int IdParent { get; set; }
        public CategoryType Type { get; set; }

        /// <summary>The title in the current language (French when there is no English one).</summary>
        public string Title => Translation.Lang == "en" && !string.IsNullOrWhiteSpace(TitleEn) ? TitleEn : TitleFr;

        /// <summary>The titles from below the root down to this category, separated by " > ".</summary>
        public string GetTitleFull()
        {
            var titles = new List<string>();
            var seen = new HashSet<int>();
            for (var c = this; c != null && c.Id != Oblelor.Database.DatabaseCategory.IdRoot && seen.Add(c.Id); c = c.IdParent == 0 ? null : GlobalDb.DefaultNotNull.Categories.Get(c.IdParent))
            {
                titles.Insert(0, c.Title);
            }
            return string.Join(" > ", titles);
        }

        public string GetTitleWithSupplierTag() => Type == CategoryType.Supplier ? Title + " (fournisseur)" : Title;
    }
}
