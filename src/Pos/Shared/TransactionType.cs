namespace Pos.Shared
{
    /// <summary>What a point-of-sale transaction ([Order].type) records; some values go by several names.</summary>
    public enum TransactionType
    {
        None = 0,
        /// <summary>A sale to a customer (with its returns as negative lines).</summary>
        Sales = 1, Sale = Sales, Invoice = Sales, Regular = Sales, Payment = Sales, Delivery = Sales, Receipt = Sales,
        /// <summary>Goods received at the store, from a supplier or from another store.</summary>
        TransfertIn = 2, Entry = TransfertIn, Restock = TransfertIn, ReceptionMdse = TransfertIn, Receive_Stock = TransfertIn,
        /// <summary>Goods sent to another store (IdStoreTransferTo).</summary>
        Transfer = 3,
        /// <summary>Money taken from or put in the cash drawer.</summary>
        PettyCash = 4,
        /// <summary>Inventory counted or adjusted by an employee.</summary>
        Inventory = 5, INVENTORY = Inventory, InventoryCount = Inventory, InventoryAdjToSet = Inventory,
        /// <summary>Goods ordered from a supplier.</summary>
        SupplierOrder = 6, PurchaseOrder = SupplierOrder,
        /// <summary>A sale made at a store for another store.</summary>
        SalesOtherStore = 7,
        /// <summary>Goods returned to the supplier.</summary>
        Return = 8,
        /// <summary>A supplier's invoice to pay.</summary>
        AccountPayable = 9,
        /// <summary>Goods thrown away.</summary>
        Waste = 10,
        /// <summary>A change of the products' cost.</summary>
        CostChange = 11,
        /// <summary>Inventory changed by a quantity (the inventory audit starts counting anew after it).</summary>
        Adjust = 12, Withdrawal = Adjust,
        /// <summary>A return the customer brought back, not put back in inventory.</summary>
        ReturnTaken = 13, CustomerRefund = ReturnTaken,
        /// <summary>A production finished: the products made are counted anew (the inventory replay starts from 0 after it).</summary>
        ProductionFinish = 14,
    }
}
