/*
 * Recomputes, for every product and store, the quantity still on its way there from all transfers
 * ever recorded. It then saves only the products whose figures moved and reports how many were
 * saved.
 */
using System.Collections.Generic;
using System.Linq;
using Pos.Shared;

namespace WebSite
{
    public partial class AdminGeneral
    {
        /// <summary>
        /// Sets each product's quantity in transfer to each store (ProductInventory.QtyInTransfer) to the quantities of the
        /// transfers sent to it (Transfer, IdStoreTransferTo) that no receipt there (TransfertIn, IdTransferReceived) took in yet.
        /// </summary>
        private void RecalculateInTransfer()
        {
            // Ids of the transfers that some receipt already refers to; a transfer listed here no
            // longer counts as in transit.
            var received = new HashSet<int>(Transaction.FindByDate(System.DateTime.MinValue, System.DateTime.MaxValue, TransactionType.TransfertIn).Select(t => t.IdTransferReceived));
            var inTransfer = new Dictionary<(int product, int store), decimal>();
            // Transfers with no destination store (IdStoreTransferTo 0) are skipped, and a
            // transfer's lines must be loaded before they can be summed.
            foreach (var transfer in Transaction.FindByDate(System.DateTime.MinValue, System.DateTime.MaxValue, TransactionType.Transfer).Where(t => t.IdStoreTransferTo != 0 && !received.Contains(t.Id)))
            {
                transfer.LoadLines();
                foreach (var line in transfer.Lines)
                {
                    // A missing key leaves qty at 0, so two lines of 3 and 2 for the same product
                    // and store add up to 5.
                    inTransfer.TryGetValue((line.IdProduct, transfer.IdStoreTransferTo), out var qty);
                    inTransfer[(line.IdProduct, transfer.IdStoreTransferTo)] = qty + line.Qty;
                }
            }
            var nbUpdated = 0;
            foreach (var product in Db.Products.Find())
            {
                var changed = false;
                // Stores already in the product's inventory are included too, so a store whose
                // transfers were all received is reset to 0.
                foreach (var idStore in (product.Inventories?.Keys ?? Enumerable.Empty<int>()).Union(inTransfer.Keys.Where(k => k.product == product.Id).Select(k => k.store)).ToList())
                {
                    inTransfer.TryGetValue((product.Id, idStore), out var qty);
                    var inventory = product.GetInventoryForStore(idStore);
                    if (inventory.QtyInTransfer != qty)
                    {
                        inventory.QtyInTransfer = qty;
                        changed = true;
                    }
                }
                // Saving only changed products keeps the reported count equal to the products
                // actually written.
                if (changed)
                {
                    product.Save();
                    nbUpdated++;
                }
            }
            UserMessage.AddMessage(MsgCategory.Ok, string.Format("{0} produits modifiés", nbUpdated), "Inventaire en transfert");
        }
    }
}
