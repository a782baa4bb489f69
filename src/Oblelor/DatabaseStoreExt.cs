namespace Oblelor
{
    /// <summary>Helpers of the store table.</summary>
    public static class DatabaseStoreExt
    {
        /// <summary>Saves the store (Store.Save).</summary>
        public static void Save(Store store) => store.Save();
    }
}
