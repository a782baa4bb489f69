using System.Collections.Generic;
using System.Linq;
using Oblelor;
using Pos.Shared;

namespace WebSite.Admin
{
    /// <summary>The recalculations run each day (and from AdminGeneral's buttons).</summary>
    public static class DailyTask
    {
        /// <summary>
        /// Sets each product's quantity reserved at each store (ProductInventory.QtyInProcess) to the sum of the reserved
        /// lines (OrderLine.Reserved) of the reservations being prepared there (internet orders New). Returns one line per
        /// product changed.
        /// </summary>
        public static List<string> RecalculateReservation()
        {
            var reserved = new Dictionary<(int product, int store), decimal>();
            foreach (var order in InternetOrder.FindReservations())
            {
                foreach (var line in order.Lines.Where(l => l.Reserved))
                {
                    reserved.TryGetValue((line.IdProduct, order.IdStore), out var qty);
                    reserved[(line.IdProduct, order.IdStore)] = qty + line.Qty;
                }
            }
            var log = new List<string>();
            foreach (var product in GlobalDb.DefaultNotNull.Products.Find())
            {
                var stores = (product.Inventories?.Keys ?? Enumerable.Empty<int>()).Union(reserved.Keys.Where(k => k.product == product.Id).Select(k => k.store)).ToList();
                var changes = new List<string>();
                foreach (var idStore in stores)
                {
                    reserved.TryGetValue((product.Id, idStore), out var qty);
                    var inventory = product.GetInventoryForStore(idStore);
                    if (inventory.QtyInProcess != qty)
                    {
                        changes.Add($"magasin #{idStore}: {Util.DecimalToString(inventory.QtyInProcess, false)} → {Util.DecimalToString(qty, false)}");
                        inventory.QtyInProcess = qty;
                    }
                }
                if (changes.Any())
                {
                    product.Save();
                    log.Add(product + " " + string.Join(", ", changes));
                }
            }
            return log;
        }
    }
}
