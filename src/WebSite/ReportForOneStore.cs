/*
 * Accumulates one store's report figures from transactions, and can merge other reports into
 * itself. AddTransaction dispatches by type, and sales go through AddSale, which fills the totals,
 * costs, per-category, per-tax-code, per-payment and per-employee sums. Add sums another report
 * into this one key by key. The derived properties are left out of JSON and are recomputed from
 * the stored totals.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Pos.Shared;

namespace WebSite
{
    /// <summary>The figures of a Report for one store (IdStore 0: all the stores together).</summary>
    public class ReportForOneStore
    {
        /// <summary>The sales, federal and provincial taxes of one tax code.</summary>
        public class Taxes
        {
            public decimal SubTotal { get; set; }
            public decimal Tax1 { get; set; }
            public decimal Tax2 { get; set; }
        }

        /// <summary>A product's quantity changed by an employee's inventory adjustment, and its value at cost.</summary>
        public class Adjustement
        {
            public string Employee { get; set; }
            public int IdStore { get; set; }
            public int IdProduct { get; set; }
            public decimal QtyChange { get; set; }
            public decimal Total { get; set; }
            /// <summary>The reason given (one of the setting InventoryAjustementCategories).</summary>
            public string Category { get; set; }
        }

        /// <summary>
        /// Lines whose product has this code are counted as security deposits, not as sales.
        /// </summary>
        private const string SecurityDepositCode = "DepotSecurite";
        /// <summary>
        /// Key used for sales that have no employee, or whose employee is blank.
        /// </summary>
        private const string NoEmployee = "<non défini>";

        public int IdStore { get; set; }

        /// <summary>Sales of the items (not gift cards nor security deposits), after rebates and refunds, before taxes.</summary>
        public decimal Sales { get; set; }
        public decimal NbItems { get; set; }
        public int NbSales { get; set; }
        public decimal TotalDiscount { get; set; }
        /// <summary>Amount given back on the returned items.</summary>
        public decimal TotalRefund { get; set; }
        public decimal AmountPayWithPoints { get; set; }
        public decimal PreparationFee { get; set; }
        public decimal Shipping { get; set; }
        public decimal GiftCardSold { get; set; }
        public decimal GiftCardUsed { get; set; }
        public decimal SecurityDepositSold { get; set; }
        public decimal SecurityDepositUsed { get; set; }
        public decimal Tax1 { get; set; }
        public decimal Tax2 { get; set; }
        public decimal Total { get; set; }
        public decimal CostTotal { get; set; }
        public decimal CostMaterial { get; set; }
        public decimal CostShipping { get; set; }
        public decimal CostCustoms { get; set; }
        public decimal CostBuild { get; set; }
        public decimal CostLabor { get; set; }
        public decimal TotalSupplierOrder { get; set; }
        /// <summary>Value at cost of the stock (when the report counted it), and of the stock on its way to the store.</summary>
        public decimal TotalInventory { get; set; }
        public decimal InventoryInTransfer { get; set; }

        /// <summary>Amount and number of payments per payment method.</summary>
        public Dictionary<int, decimal> Payments { get; set; } = new Dictionary<int, decimal>();
        public Dictionary<int, int> PaymentCounts { get; set; } = new Dictionary<int, int>();
        /// <summary>Per customer tax code, and per product tax code.</summary>
        public Dictionary<char, Taxes> TaxesPerCustomer { get; set; } = new Dictionary<char, Taxes>();
        public Dictionary<char, Taxes> TaxesPerProduct { get; set; } = new Dictionary<char, Taxes>();
        /// <summary>Per category and brand (0: products without category).</summary>
        public Dictionary<int, decimal> SalesByCategory { get; set; } = new Dictionary<int, decimal>();
        public Dictionary<int, decimal> QtyByCategory { get; set; } = new Dictionary<int, decimal>();
        public Dictionary<int, decimal> CostByCategory { get; set; } = new Dictionary<int, decimal>();
        /// <summary>Stock at cost per main category (with its parents) and brand.</summary>
        public Dictionary<int, decimal> InventoryByCategory { get; set; } = new Dictionary<int, decimal>();
        /// <summary>Cost of the goods sent to each other store.</summary>
        public Dictionary<int, decimal> TransferToOtherStore { get; set; } = new Dictionary<int, decimal>();
        /// <summary>Per employee, the items' amount and the number of items of each sale.</summary>
        public Dictionary<string, List<decimal>> SalesPerEmployes { get; set; } = new Dictionary<string, List<decimal>>();
        public Dictionary<string, List<decimal>> NbItemsPerEmployes { get; set; } = new Dictionary<string, List<decimal>>();
        public List<Adjustement> Adjustements { get; set; } = new List<Adjustement>();
        public List<CashierCounts> Cashiers { get; set; }

        /// <summary>Adjustments per category, filled by the page that shows them.</summary>
        [JsonIgnore]
        public Dictionary<string, decimal> AdjustementPerCategory { get; set; }

        /// <summary>Sales without taxes nor gift cards, with the shipping and preparation fees, less the points used.</summary>
        [JsonIgnore]
        public decimal NetSales => Sales - AmountPayWithPoints + PreparationFee + Shipping;

        [JsonIgnore]
        public decimal SecurityDepositTotal => SecurityDepositSold + SecurityDepositUsed;

        [JsonIgnore]
        public decimal AverageSales => NetSales.SafeDivision(NbSales);

        [JsonIgnore]
        public decimal AverageItems => NbItems.SafeDivision(NbSales);

        /// <summary>Share of the sales left after the cost.</summary>
        [JsonIgnore]
        public decimal Profit => (Sales - CostTotal).SafeDivision(Sales);

        [JsonIgnore]
        public List<Adjustement> AdjustementsNotNull => Adjustements ?? new List<Adjustement>();

        /// <summary>
        /// A payment method that was never used gives 0.
        /// </summary>
        public decimal GetPayment(int method) => Payments.GetValueOrDefault(method);

        public int GetPaymentCount(int method) => PaymentCounts.GetValueOrDefault(method);

        public decimal GetPaymentTotal() => Payments.Values.Sum();

        public decimal GetSalesByCategory(int idCategory) => SalesByCategory.GetValueOrDefault(idCategory);

        public decimal GetQtyByCategory(int idCategory) => QtyByCategory.GetValueOrDefault(idCategory);

        public decimal GetCostByCategory(int idCategory) => CostByCategory.GetValueOrDefault(idCategory);

        /// <summary>
        /// Same ratio as Profit, but for a single category or brand; a missing category gives 0 for
        /// both sales and cost.
        /// </summary>
        public decimal GetProfit(int idCategory) => (GetSalesByCategory(idCategory) - GetCostByCategory(idCategory)).SafeDivision(GetSalesByCategory(idCategory));

        public decimal GetInventory(int idCategory) => InventoryByCategory.GetValueOrDefault(idCategory);

        /// <summary>Stock at cost against the cost of what was sold in the period.</summary>
        public decimal GetInventoryRatio(int idCategory) => GetInventory(idCategory).SafeDivision(GetCostByCategory(idCategory));

        /// <summary>Counts a transaction of the store, its lines loaded.</summary>
        internal void AddTransaction(Transaction t)
        {
            // Types that are not listed here, such as receptions, returns, waste and cost changes,
            // add nothing to the report.
            switch (t.Type)
            {
                case TransactionType.Sales:
                    AddSale(t);
                    break;
                case TransactionType.Transfer:
                    // The cost of the transferred lines is summed under the destination store's
                    // id.
                    Util.AddToDictionary(TransferToOtherStore, t.IdStoreTransferTo, t.Lines.Sum(Cost));
                    break;
                case TransactionType.SupplierOrder:
                    TotalSupplierOrder += t.SubTotalItem;
                    break;
                case TransactionType.Inventory:
                case TransactionType.Adjust:
                    // Each line becomes one adjustment. Its category is the transaction's notes,
                    // and its value comes from the same cost rule used for sales.
                    Adjustements.AddRange(t.Lines.Select(l => new Adjustement
                    {
                        Employee = t.Employee, IdStore = t.IdStore, IdProduct = l.IdProduct, QtyChange = l.Qty, Total = Cost(l), Category = t.Notes,
                    }));
                    break;
            }
        }

        /// <summary>
        /// Uses the line's stored cost when there is one, otherwise quantity times the product's
        /// total cost, and 0 without a product. Example: no stored cost, Qty 3 and a product
        /// CostTotal of 4 give 12.
        /// </summary>
        private static decimal Cost(TransactionLine line) => line.Cost ?? line.Qty * (line.Product?.CostTotal ?? 0);

        private void AddSale(Transaction t)
        {
            // Tax, total, shipping, fees and points come from the whole transaction, so gift card
            // and deposit lines are included in them.
            NbSales++;
            Tax1 += t.Tax1;
            Tax2 += t.Tax2;
            Total += t.Total;
            Shipping += t.ShippingCost;
            PreparationFee += t.PreparationFee;
            AmountPayWithPoints += t.AmountPayWithPoints;
            if (t.Payment != null)
            {
                // Only non-zero amounts count, so each method used in a sale adds exactly 1 to its
                // count.
                foreach (var payment in t.Payment.Amounts.Where(a => a.Value != 0))
                {
                    Util.AddToDictionary(Payments, (int)payment.Key, payment.Value);
                    PaymentCounts[(int)payment.Key] = GetPaymentCount((int)payment.Key) + 1;
                }
                GiftCardUsed += t.Payment.Get(PaymentMethod.GiftCard);
            }
            decimal sales = 0, items = 0;
            foreach (var line in t.Lines)
            {
                var product = line.Product;
                // Gift card lines add only to GiftCardSold. They are skipped for sales, cost,
                // categories, taxes per code and employees.
                if (product?.IsGiftCard == true)
                {
                    GiftCardSold += line.SubTotal;
                    continue;
                }
                if (product?.Code == SecurityDepositCode)
                {
                    // A positive quantity counts as a deposit sold. Zero or negative counts as a
                    // deposit used.
                    if (line.Qty > 0) SecurityDepositSold += line.SubTotal;
                    else SecurityDepositUsed += line.SubTotal;
                    continue;
                }
                sales += line.SubTotal;
                items += line.Qty;
                TotalDiscount += line.Discount;
                // A returned line still lowers Sales, while its amount is added positively here. A
                // subtotal of -20 adds 20 to TotalRefund.
                if (line.SubTotal < 0)
                {
                    TotalRefund -= line.SubTotal;
                }
                var cost = Cost(line);
                // Cost is added even without a product, but the breakdown below needs one. So the
                // parts can add up to less than CostTotal.
                CostTotal += cost;
                if (product != null)
                {
                    CostMaterial += line.Qty * product.CostMaterial;
                    CostShipping += line.Qty * product.CostShipping;
                    CostCustoms += line.Qty * product.CostCustoms;
                    CostBuild += line.Qty * product.CostBuild;
                    CostLabor += line.Qty * product.CostLabor;
                }
                // A line is counted in every one of its product's categories plus its brand, so
                // per-category sums can exceed Sales. A product with categories {3, 7} and brand
                // 12 adds its subtotal under 3, 7 and 12. With no categories, the line goes under
                // 0.
                var categories = product?.IdCategoriesComplete ?? new HashSet<int>();
                if (categories.Count == 0)
                {
                    categories.Add(0);
                }
                if (product != null && product.IdCategoryBrand != 0)
                {
                    categories.Add(product.IdCategoryBrand);
                }
                foreach (var idCategory in categories)
                {
                    Util.AddToDictionary(SalesByCategory, idCategory, line.SubTotal);
                    Util.AddToDictionary(QtyByCategory, idCategory, line.Qty);
                    Util.AddToDictionary(CostByCategory, idCategory, cost);
                }
                // A line tax code of '\0' means none was set. The product's code is used then, and
                // Transaction.DefautTax when there is no product.
                AddTaxes(TaxesPerProduct, line.TaxCode != '\0' ? line.TaxCode : product?.TaxCode ?? Transaction.DefautTax, line.SubTotal, line.Tax1, line.Tax2);
                // The same line is also grouped under the customer's tax code of the whole
                // transaction.
                AddTaxes(TaxesPerCustomer, t.TaxCode, line.SubTotal, line.Tax1, line.Tax2);
            }
            Sales += sales;
            NbItems += items;
            var employee = string.IsNullOrWhiteSpace(t.Employee) ? NoEmployee : t.Employee;
            // One entry is added per sale, so each list's length is that employee's number of
            // sales.
            AddToList(SalesPerEmployes, employee, sales);
            AddToList(NbItemsPerEmployes, employee, items);
        }

        private static void AddTaxes(Dictionary<char, Taxes> taxes, char code, decimal subTotal, decimal tax1, decimal tax2)
        {
            // The first time a code is seen, a zeroed Taxes is created and stored before the sums
            // are added.
            if (!taxes.TryGetValue(code, out var sum))
            {
                sum = taxes[code] = new Taxes();
            }
            sum.SubTotal += subTotal;
            sum.Tax1 += tax1;
            sum.Tax2 += tax2;
        }

        private static void AddToList(Dictionary<string, List<decimal>> lists, string key, decimal value)
        {
            if (!lists.TryGetValue(key, out var list))
            {
                list = lists[key] = new List<decimal>();
            }
            list.Add(value);
        }

        /// <summary>Adds the figures of another store or period to these.</summary>
        public void Add(ReportForOneStore other)
        {
            Sales += other.Sales; NbItems += other.NbItems; NbSales += other.NbSales; TotalDiscount += other.TotalDiscount; TotalRefund += other.TotalRefund;
            AmountPayWithPoints += other.AmountPayWithPoints; PreparationFee += other.PreparationFee; Shipping += other.Shipping;
            GiftCardSold += other.GiftCardSold; GiftCardUsed += other.GiftCardUsed; SecurityDepositSold += other.SecurityDepositSold; SecurityDepositUsed += other.SecurityDepositUsed;
            Tax1 += other.Tax1; Tax2 += other.Tax2; Total += other.Total;
            CostTotal += other.CostTotal; CostMaterial += other.CostMaterial; CostShipping += other.CostShipping; CostCustoms += other.CostCustoms; CostBuild += other.CostBuild; CostLabor += other.CostLabor;
            TotalSupplierOrder += other.TotalSupplierOrder; TotalInventory += other.TotalInventory; InventoryInTransfer += other.InventoryInTransfer;
            foreach (var d in new[] { (Payments, other.Payments), (SalesByCategory, other.SalesByCategory), (QtyByCategory, other.QtyByCategory), (CostByCategory, other.CostByCategory), (InventoryByCategory, other.InventoryByCategory), (TransferToOtherStore, other.TransferToOtherStore) })
            {
                foreach (var kv in d.Item2)
                {
                    Util.AddToDictionary(d.Item1, kv.Key, kv.Value);
                }
            }
            // Counts are handled apart from the other dictionaries because they hold int values.
            foreach (var kv in other.PaymentCounts)
            {
                PaymentCounts[kv.Key] = GetPaymentCount(kv.Key) + kv.Value;
            }
            foreach (var d in new[] { (TaxesPerCustomer, other.TaxesPerCustomer), (TaxesPerProduct, other.TaxesPerProduct) })
            {
                foreach (var kv in d.Item2)
                {
                    AddTaxes(d.Item1, kv.Key, kv.Value.SubTotal, kv.Value.Tax1, kv.Value.Tax2);
                }
            }
            foreach (var d in new[] { (SalesPerEmployes, other.SalesPerEmployes), (NbItemsPerEmployes, other.NbItemsPerEmployes) })
            {
                foreach (var kv in d.Item2)
                {
                    // Per-sale values are appended, not summed, so the merged lists still have one
                    // entry per sale.
                    kv.Value.ForEach(v => AddToList(d.Item1, kv.Key, v));
                }
            }
            Adjustements.AddRange(other.AdjustementsNotNull);
            // Cashiers stays null only when both reports have none. Otherwise the two lists are
            // joined into a new list.
            if (other.Cashiers != null)
            {
                Cashiers = (Cashiers ?? new List<CashierCounts>()).Concat(other.Cashiers).ToList();
            }
        }
    }
}
