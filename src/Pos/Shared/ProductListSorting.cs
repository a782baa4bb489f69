namespace Pos.Shared
{
    /// <summary>The order of a listing's products (the values of the listing's sorting list).</summary>
    public enum ProductListSorting
    {
        /// <summary>By title; new products the latest first, favourites the latest made favourite first.</summary>
        Default = 0,
        PriceAsc = 1,
        PriceDesc = 2,
        Name = 3,
        Newest = 4,
    }
}
