using System.Collections.Generic;
using Pos.Shared;

namespace Oblelor.Controllers
{
    /// <summary>Changes to a product's place in the catalogue of the database.</summary>
    public class ProductController
    {
        public IDatabase Db { get; }

        public ProductController(IDatabase db)
        {
            Db = db;
        }

        /// <summary>
        /// Puts the product in the category, which becomes its default category when it has none yet;
        /// nothing for no category (0). Nothing is saved.
        /// </summary>
        public void AddCategory(Product product, int idCategory)
        {
            if (idCategory == 0)
            {
                return;
            }
            (product.IdCategories ?? (product.IdCategories = new HashSet<int>())).Add(idCategory);
            if (product.IdCategoryDefault == 0)
            {
                product.IdCategoryDefault = idCategory;
            }
        }
    }
}
