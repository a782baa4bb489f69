/*
 * Site settings, read by key or through typed properties.
 */
namespace Oblelor
{
    public interface ISettings
    {
        string Get(string key, string defaultValue = null);
        /// <summary>
        /// Stores a value under the key; DatabaseSpecification uses it to keep a new id.
        /// </summary>
        void Update(string key, object value);

        string Name { get; }
        string WebSite { get; }
        bool PickStoreEnable { get; }
        string FacebookPixel { get; }
        int NbProductsPerPage { get; }
        int NewProductCountMaxListing { get; }

        string GetPictureUrlFullSize(int idImage);
    }
}
