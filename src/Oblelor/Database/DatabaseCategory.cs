/*
 * The category table with typed lookups. Every query filters the full list returned by Find in
 * memory, and GetRoot creates the root category when the table is empty.
 */
using System.Collections.Generic;
using System.Linq;
using Pos.Shared;
using WebSite;

namespace Oblelor.Database
{
    public class DatabaseCategory : DatabaseWithNotification<Category>
    {
        /// <summary>
        /// Id the root category is read from.
        /// </summary>
        public const int IdRoot = 1;

        public DatabaseCategory(CommunicationServer server) : base("category", server)
        {
        }

        public List<Category> FindByType(CategoryType type) => Find().Where(c => c.Type == type).ToList();

        /// <summary>The categories (suppliers) of that e-mail address, any case.</summary>
        public List<Category> FindByEmail(string email) =>
            string.IsNullOrWhiteSpace(email) ? new List<Category>() : Find().Where(c => string.Equals(c.Email?.Trim(), email.Trim(), System.StringComparison.OrdinalIgnoreCase)).ToList();

        /// <summary>The brands.</summary>
        public List<Category> GetManufacturer() => FindByType(CategoryType.Brand);

        /// <summary>
        /// Brands and suppliers together, in the order Find returns them.
        /// </summary>
        public List<Category> GetManufacturersOrSuppliers() => Find().Where(c => c.Type == CategoryType.Brand || c.Type == CategoryType.Supplier).ToList();

        /// <summary>The root of the categories, created on a new database.</summary>
        public Category GetRoot()
        {
            var root = Get(IdRoot);
            // The root is created only on an empty table, so a table with categories but no id 1
            // gives null.
            if (root == null && Find().Count == 0)
            {
                root = new Category { TitleFr = "Catégories", TitleEn = "Categories" };
                Upsert(root);
            }
            return root;
        }
    }
}
