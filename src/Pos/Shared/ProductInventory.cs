namespace Pos.Shared
{
    /// <summary>The inventory of a product at one store.</summary>
    public class ProductInventory
    {
        /// <summary>The store (the key of Product.Inventories).</summary>
        public int IdStore { get; set; }
        /// <summary>Quantity on hand taken by orders being prepared.</summary>
        public decimal QtyInProcess { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public decimal QtyInStockOrInTransfer => Qty + QtyInTransfer;

        /// <summary>Quantity on hand.</summary>
        public decimal Qty { get; set; }
        public decimal QtyMin { get; set; }
        public decimal QtyMax { get; set; }
        /// <summary>Quantity on its way from another store.</summary>
        public decimal QtyInTransfer { get; set; }
        /// <summary>Quantity ordered from the supplier, not received yet.</summary>
        public decimal QtyOrdered { get; set; }
        /// <summary>Quantities counted in the shop and in the back store during an inventory recount (admin/InventoryRecount sets both to 0 at its start).</summary>
        public decimal QtyFrontStore { get; set; }
        public decimal QtyBackStore { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public decimal InStock => Qty;
    }
}
