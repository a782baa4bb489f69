using System.Collections.Generic;
using System.Linq;
using Oblelor.Database;
using Pos.Shared;

namespace Oblelor
{
    /// <summary>Queries on the products table.</summary>
    public class DatabaseProduct
    {
        private readonly DatabaseProducts _products;
        private readonly Settings _settings;

        public DatabaseProduct(DatabaseProducts products, Settings settings)
        {
            _products = products;
            _settings = settings;
        }

        /// <summary>Every product.</summary>
        public List<Product> GetAll() => _products.Find();

        /// <summary>The favourite (star) products listed on the site, the latest made favourite first, up to NbStarProducts.</summary>
        public List<Product> GetStar() =>
            _products.Find().Where(p => p.IsFavorite && p.CanBeViewOnline && p.Status != ProductStatus.Hidden)
                .OrderByDescending(p => p.DateProductStar).Take(_settings.NbStarProducts).ToList();
    }
}
