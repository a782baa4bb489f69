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

        /// <summary>The store serves orders of that delivery: pickup from its inventory for pickup, the others from its inventory for shipping.</summary>
        public bool Can(DeliveryOption delivery) => delivery == DeliveryOption.PICKUP ? InventoryForPickup : InventoryForShipping;

        public void Save() => GlobalDb.DefaultNotNull.Stores.Upsert(this);
    }
}
