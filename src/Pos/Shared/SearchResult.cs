using System.Collections.Generic;

namespace Pos.Shared
{
    /// <summary>A product found, with the other variants of its group.</summary>
    public class SearchResult
    {
        private readonly List<Product> _products = new List<Product>();

        /// <param name="text">The text that found it.</param>
        /// <param name="score">How well it matches.</param>
        public SearchResult(string text, int score)
        {
            Text = text;
            Score = score;
        }

        public readonly string Text;
        public readonly int Score;

        public void AddProduct(Product product) => _products.Add(product);

        public bool HasMultipleProducts => _products.Count > 1;

        /// <summary>The product to show: the variants combined into one, the only one, or null for none.</summary>
        public Product Pro => _products.Count == 0 ? null : HasMultipleProducts ? Product.GetCombined(_products) : _products[0];
    }
}
