using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;
using Oblelor;
using Oblelor.Database;
using OblelorSecurity;

namespace Pos.Shared
{
    /// <summary>An order of the web site; while waiting for its payment, the customer's cart.</summary>
    public class InternetOrder : StandardObject
    {
        private static readonly DatabaseInternetOrder _table = new DatabaseInternetOrder();

        public int IdCustomer { get; set; }
        public InternetOrderStatus Status { get; set; }
        public int IdReferrer { get; set; }
        public int IdStore { get; set; }
        public DeliveryOption Delivery { get; set; }
        /// <summary>The carrier's agency an order DROP_AGENCY goes to.</summary>
        public string DropLocation { get; set; }
        public string Carrier { get; set; }
        public string CarrierClientId { get; set; }
        public string Notes { get; set; }
        /// <summary>Placed on the web site rather than at a store.</summary>
        public bool SourceWeb { get; set; }
        public DateTime DateModified { get; set; }
        public List<OrderLine> Lines { get; set; } = new List<OrderLine>();
        public List<string> PromoCodes { get; set; } = new List<string>();
        public List<GiftCard> GiftCards { get; set; } = new List<GiftCard>();
        public Address BillingAddress { get; set; }
        public Address ShippingAddress { get; set; }
        /// <summary>Shipped to an address other than the billing one.</summary>
        public bool? HasShippingAddress { get; set; }

        public string Currency => "CAD";

        /// <summary>What a product that can't be added to the cart for want of stock says.</summary>
        public static string OutOfStockText => Translation.GetText("OutOfStock");

        /// <summary>Earns loyalty points: the order has a customer.</summary>
        [JsonIgnore]
        public bool CanHavePoints => IdCustomer != 0;

        /// <summary>The promotions running for this order that give the product the largest rebate, alone and in a group.</summary>
        public PromotionPercentage GetBestPromotion(Product product)
        {
            var best = new PromotionPercentage();
            if (product == null || product.Price == 0)
            {
                return best;
            }
            foreach (var promotion in Promotion.FilterByContext(Promotion.FindAll(), this).Where(p => p.Points == 0 && p.IsAffecting(product)))
            {
                var percentage = promotion.RebateAmount(product) * 100 / product.Price;
                if (promotion.IsGroup)
                {
                    if (best.GroupPromo == null || percentage > best.GroupPercentage)
                    {
                        best.GroupPromo = promotion;
                        best.GroupPercentage = percentage;
                    }
                }
                else if (best.SinglePromo == null || percentage > best.SinglePercentage)
                {
                    best.SinglePromo = promotion;
                    best.SinglePercentage = percentage;
                }
            }
            return best;
        }

        /// <summary>The product's price for this order: with the best promotion of the product alone.</summary>
        public decimal GetPriceOf(Product product) => product.Price - (GetBestPromotion(product).SinglePromo?.RebateAmount(product) ?? 0);

        [JsonIgnore]
        public Customer Customer => IdCustomer == 0 ? null : GlobalDb.DefaultNotNull.Customers.Get(IdCustomer);

        public bool IsEmpty => !Lines.Any();

        public bool IsShippedByMail => Delivery == DeliveryOption.SHIPPING;

        /// <summary>Something in the order can be shipped.</summary>
        public bool CanBeShipped => Lines.Any(l => l.Product?.IsTangible == true);

        public int NbItems => (int)Lines.Sum(l => l.Qty);

        /// <summary>Total of the lines, before taxes.</summary>
        public decimal SubTotalItem => Lines.Sum(l => l.Qty * l.UnitPrice);

        /// <summary>Total of the lines with the taxes of each product's tax code.</summary>
        public decimal Total => Math.Round(Lines.Sum(l =>
        {
            var tax = Tax.Cache(l.Product?.TaxCode ?? Transaction.DefautTax);
            return l.Qty * l.UnitPrice * (1 + ((tax?.Rate1 ?? 0) + (tax?.Rate2 ?? 0)) / 100);
        }), 2);

        public static InternetOrder Select(int id) => _table.Get(id);

        public static List<InternetOrder> FindByCustomer(int idCustomer, InternetOrderStatus status) =>
            _table.FindBy(idCustomer, status);

        public bool IsAlreadyConfirmed() => Status != InternetOrderStatus.WaitingPayment;

        /// <summary>The billing address, the customer's when the order has none yet.</summary>
        public Address GetBillingAddress() => BillingAddress ?? (BillingAddress = Customer?.GetBillingAddress() ?? new Address());

        public Address GetShippingAddress() => ShippingAddress ?? (ShippingAddress = new Address());

        /// <summary>The store that serves the order; the cookies remember the visitor's choice.</summary>
        public void SetStore(int idStore, CookieManagement cookies = null)
        {
            IdStore = idStore;
            cookies?.SetStore(idStore);
        }

        /// <summary>Adds the quantity of the product: to its line when the order has one, else on a new line at the product's price.</summary>
        public void AddItem(Product product, decimal qty)
        {
            var line = Lines.FirstOrDefault(l => l.IdProduct == product.Id);
            if (line == null)
            {
                Lines.Add(new OrderLine { IdProduct = product.Id, Product = product, Qty = qty, UnitPrice = product.Price });
            }
            else
            {
                line.Qty += qty;
            }
        }

        /// <summary>Finds each line's product again and prices the lines of a cart at the product's price.</summary>
        public void Recalculate()
        {
            var products = GlobalDb.DefaultNotNull.Products;
            foreach (var line in Lines)
            {
                line.Product = products.Get(line.IdProduct);
                if (line.Product != null && Status == InternetOrderStatus.WaitingPayment)
                {
                    line.UnitPrice = line.Product.Price;
                }
            }
        }

        public void Save(string reason)
        {
            DateModified = DateTime.Now;
            _table.Upsert(this);
            Pos.LogFile.Log("orders", $"#{Id} {reason}");
        }

        private class DatabaseInternetOrder : DatabaseWithNotification<InternetOrder>
        {
            public DatabaseInternetOrder() : base("InternetOrder", null)
            {
            }

            public List<InternetOrder> FindBy(int idCustomer, InternetOrderStatus status) =>
                Select(" where IdCustomer = @c and Status = @s", new[] { new SqlParameter("@c", idCustomer), new SqlParameter("@s", (int)status) });

            protected override Dictionary<string, object> Columns(InternetOrder obj) => new Dictionary<string, object>
            {
                ["Status"] = (int)obj.Status, ["IdCustomer"] = obj.IdCustomer == 0 ? (object)null : obj.IdCustomer, ["DateModified"] = obj.DateModified,
            };
        }
    }
}
