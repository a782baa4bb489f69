using System;
using System.Collections.Generic;
using System.Linq;
using Oblelor;
using Oblelor.Database;
using Pos.Shared;

namespace WebSite.Admin
{
    /// <summary>The categories, brands and suppliers an import names: found by title (any case, accents or not), created when missing.</summary>
    public static class ImportCategoryHelper
    {
        private static List<Category> _categories;
        private static bool _matchRef;

        private static List<Category> Categories => _categories ?? (_categories = GlobalDb.DefaultNotNull.Categories.Find());

        /// <summary>Reads the categories again at the next lookup; with matchRef, a name also finds the category of that reference (Category.Ref).</summary>
        public static void Reset(bool matchRef)
        {
            _categories = null;
            _matchRef = matchRef;
        }

        private static string Key(string text) => Util.StripAccent(text?.Trim() ?? "").ToLowerInvariant();

        private static Category Find(string name, CategoryType type, int idParent)
        {
            var key = Key(name);
            var candidates = Categories.Where(c => c.Type == type && (idParent == 0 || c.IdParent == idParent)).ToList();
            return candidates.FirstOrDefault(c => Key(c.TitleFr) == key || Key(c.TitleEn) == key)
                ?? (_matchRef ? candidates.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c.Ref) && Key(c.Ref) == key) : null);
        }

        /// <summary>
        /// The id of the category of the type with that title, under the parent when one is given
        /// (anywhere otherwise); created when missing (under the parent, else the root), with its
        /// English title. A blank name gives the parent.
        /// </summary>
        public static int GetCategory(string name, CategoryType type, string nameEn = null, int idParent = 0)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return idParent;
            }
            var category = Find(name, type, idParent);
            if (category == null)
            {
                // Read again: another request may have added it since.
                _categories = null;
                category = Find(name, type, idParent);
            }
            if (category == null)
            {
                category = new Category
                {
                    TitleFr = Util.LowerCaseName(name.Trim()),
                    TitleEn = string.IsNullOrWhiteSpace(nameEn) ? null : Util.LowerCaseName(nameEn.Trim()),
                    Type = type,
                    IdParent = idParent == 0 ? DatabaseCategory.IdRoot : idParent,
                };
                category.Save();
                Categories.Add(category);
            }
            return category.Id;
        }
    }
}
