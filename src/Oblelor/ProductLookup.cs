using System.Collections.Generic;
using Pos.Shared;

namespace Oblelor
{
    /// <summary>The products by their id (IdReference) or code (CodeRef) in the system an import reads, read once from the products table.</summary>
    public class ProductLookup
    {
        private readonly Dictionary<int, Product> _byIdReference = new Dictionary<int, Product>();
        private readonly Dictionary<string, Product> _byCodeRef = new Dictionary<string, Product>();

        public ProductLookup(DatabaseProduct products)
        {
            foreach (var p in products.GetAll())
            {
                AddProduct(p);
            }
        }

        /// <summary>The product whose IdReference is this id; null when none.</summary>
        public Product GetByRef(int idReference) => _byIdReference.TryGetValue(idReference, out var p) ? p : null;

        /// <summary>The product whose CodeRef is this code; null when none.</summary>
        public Product GetByRef(string codeRef) => codeRef != null && _byCodeRef.TryGetValue(codeRef, out var p) ? p : null;

        /// <summary>Makes the product found by its IdReference and CodeRef (a new product is saved by its caller).</summary>
        public void AddProduct(Product p)
        {
            if (p.IdReference != 0)
            {
                _byIdReference[p.IdReference] = p;
            }
            if (!string.IsNullOrEmpty(p.CodeRef))
            {
                _byCodeRef[p.CodeRef] = p;
            }
        }
    }
}
