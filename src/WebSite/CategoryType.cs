namespace WebSite
{
    /// <summary>What a category groups; a second spelling of a kind is an alias of its value.</summary>
    public enum CategoryType
    {
        Category = 0, Categorie = Category, Normal = Category, Default = Category, Product = Category, PRODUCT = Category, Products = Category, Produit = Category, Daily = Category,
        Brand = 1, BRAND = Brand, ProductBrand = Brand,
        Supplier = 2, SUPPLIER = Supplier, Suppliers = Supplier, Fournisseur = Supplier, DISTRIBUTEUR = Supplier,
    }
}
