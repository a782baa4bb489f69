namespace Oblelor
{
    /// <summary>Stores saved by the code that names the store table's helpers apart from Store.</summary>
    public static class DatabaseStoreExt
    {
        /// <summary>Saves the store (Store.Save).</summary>
        public static void Save(Store store) => store.Save();
    }
}
