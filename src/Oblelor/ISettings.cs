namespace Oblelor
{
    public interface ISettings
    {
        string Get(string key, string defaultValue = null);
        void Update(string key, object value);

        // Read through IDatabase.Settings by the listing pages.
        string Name { get; }
        string WebSite { get; }
        bool PickStoreEnable { get; }
        string FacebookPixel { get; }
        int NbProductsPerPage { get; }
        int NewProductCountMaxListing { get; }

        // Read through IDatabase.Settings by the printed order (POSViewOrder).
        string GetPictureUrlFullSize(int idImage);
    }
}
