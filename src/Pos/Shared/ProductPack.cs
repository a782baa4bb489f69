using System.Collections.Generic;
using System.Linq;

namespace Pos.Shared
{
    /// <summary>Products given by their categories and ids.</summary>
    public class ProductPack
    {
        public HashSet<int> IdCategories { get; set; } = new HashSet<int>();
        public HashSet<int> IdProducts { get; set; } = new HashSet<int>();

        /// <summary>The product is one of them, or in one of the categories (or below).</summary>
        public bool IsMatch(Product product) =>
            (IdProducts != null && IdProducts.Contains(product.Id)) || (IdCategories != null && product.IdCategoriesComplete.Overlaps(IdCategories));

        /// <summary>The same text for two packs of the same products.</summary>
        public override string ToString() =>
            "c:" + string.Join(",", (IdCategories ?? new HashSet<int>()).OrderBy(i => i)) + ";p:" + string.Join(",", (IdProducts ?? new HashSet<int>()).OrderBy(i => i));
    }
}
