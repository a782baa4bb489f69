using System.Collections.Generic;
using Oblelor;
using Oblelor.Database;

namespace Pos.Shared
{
    /// <summary>Products (Products) and what goes with them (Suggestions), suggested on their pages (table ProductFamilies).</summary>
    public class ProductFamily : StandardObject
    {
        private static readonly DatabaseWithNotification<ProductFamily> _table = new DatabaseWithNotification<ProductFamily>("ProductFamilies", null);

        public string Name { get; set; }
        public ProductPack Products { get; set; } = new ProductPack();
        public ProductPack Suggestions { get; set; } = new ProductPack();

        public static List<ProductFamily> FindAll() => _table.Find();

        /// <summary>The products to suggest with the product; null when it is not of the family.</summary>
        public ProductPack GetSuggestionsFor(Product product) => Products != null && Products.IsMatch(product) ? Suggestions : null;
    }
}
