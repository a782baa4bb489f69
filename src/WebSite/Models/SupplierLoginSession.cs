using Pos.Shared;

namespace WebSite.Models
{
    /// <summary>A supplier at the supplier intranet (kept in the session): the e-mail given, the supplier of that e-mail, signed in or not.</summary>
    public class SupplierLoginSession
    {
        public string Email { get; set; }
        public Category Supplier { get; set; }
        public bool IsAutenticated { get; set; }

        /// <summary>The product is one of the supplier's: bought from it, or of its brand.</summary>
        public bool HasAccessTo(Product product) =>
            Supplier != null && (product.IdCategorySuppliers?.Contains(Supplier.Id) == true || product.IdCategoryBrand == Supplier.Id);
    }
}
