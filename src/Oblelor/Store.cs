namespace Oblelor
{
    public class Store : StandardObject
    {
        public string Name { get; set; }
        public bool Enable { get; set; }
        public bool VisibleOnline { get; set; }
        public bool InventoryForShipping { get; set; }
        public bool InventoryForPickup { get; set; }
        /// <summary>Province code, e.g. QC.</summary>
        public string Province { get; set; }

        public void Save() => GlobalDb.DefaultNotNull.Stores.Upsert(this);
    }
}
