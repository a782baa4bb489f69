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

        /// <summary>Reaches the customer by a carrier (shipped, or to a carrier's agency) rather than picked up.</summary>
        public bool IsShipping => Delivery != DeliveryOption.PICKUP;

        /// <summary>When shipped: the shipping cost of each tangible product times its quantity.</summary>
        public decimal ShippingCost => IsShipping ? Lines.Where(l => l.Product?.IsTangible == true).Sum(l => l.Qty * l.Product.ShippingCost) : 0;

        /// <summary>Taxes of the lines, each at its product's tax code, and of the shipping, at the standard taxes.</summary>
        public decimal Taxes => Math.Round(Lines.Sum(l => l.Qty * l.UnitPrice * TaxRate(l.Product?.TaxCode ?? Transaction.DefautTax))
            + ShippingCost * TaxRate(Transaction.DefautTax), 2);

        private static decimal TaxRate(char code)
        {
            var tax = Tax.Cache(code);
            return ((tax?.Rate1 ?? 0) + (tax?.Rate2 ?? 0)) / 100;
        }

        /// <summary>SubTotal (the lines, the shipping, the fees, less the rebates) and the taxes.</summary>
        public decimal Total => SubTotal + Taxes;

        /// <summary>What is left to pay once the gift cards applied are taken off the total.</summary>
        public decimal TotalToPaid => Math.Max(0, Total - GiftCards.Sum(g => g.Amount));

        /// <summary>The order's number as the customer and the store see it.</summary>
        public string IdStr => "C" + Id;

        /// <summary>When the customer sent the order, paid.</summary>
        public DateTime DateClientSent { get; set; }

        /// <summary>The name of the PaymentMethod the customer chose.</summary>
        public string PaymentMode { get; set; }

        /// <summary>What paid the order: the amount of each method, and the gift cards.</summary>
        public Payments Payments { get; set; } = new Payments();

        /// <summary>Removes the lines with no quantity left; true when it removed any.</summary>
        public bool RemoveProductCantBeOrdered() => Lines.RemoveAll(l => l.Qty <= 0) > 0;

        /// <summary>The order as a table: its lines, then subtotal, shipping, taxes, total, the gift cards and what is left to pay.</summary>
        [JsonIgnore]
        public string CartSummaryHtml
        {
            get
            {
                if (IsEmpty)
                {
                    return "<p class=\"cart-empty\">" + Translation.GetText("CartEmpty") + "</p>";
                }
                var html = new System.Text.StringBuilder("<table class=\"cart-summary\">");
                foreach (var l in Lines)
                {
                    html.Append($"<tr><td>{System.Web.HttpUtility.HtmlEncode(l.Product?.TitleWeb ?? "#" + l.IdProduct)}</td><td>{l.Qty:0.###}</td><td>{l.UnitPrice:c}</td><td>{l.Qty * l.UnitPrice:c}</td></tr>");
                }
                void Row(string text, decimal amount, string css) => html.Append($"<tr class=\"{css}\"><td colspan=\"3\">{text}</td><td>{amount:c}</td></tr>");
                Row(Translation.GetText("SubTotal"), SubTotalItem, "subtotal");
                if (IsShipping)
                {
                    Row(Translation.GetText("ShippingCost"), ShippingCost, "shipping");
                }
                Row(Translation.GetText("Taxes"), Taxes, "taxes");
                Row(Translation.GetText("Total"), Total, "total");
                foreach (var card in GiftCards)
                {
                    Row($"{Translation.GetText("GiftCard")} #{System.Web.HttpUtility.HtmlEncode(card.Number)}", -card.Amount, "giftcard");
                }
                if (GiftCards.Any())
                {
                    Row(Translation.GetText("TotalToPaid"), TotalToPaid, "topay");
                }
                return html.Append("</table>").ToString();
            }
        }

        /// <summary>The invoice of the order as HTML: its number, date, customer, addresses, lines and totals, and how it is paid.</summary>
        public string DownloadInvoice()
        {
            var customer = Customer;
            var address = GetBillingAddress();
            var html = new System.Text.StringBuilder();
            html.Append($"<div class=\"invoice\"><h2>{Translation.GetText("PurchaseOrder")} {IdStr}</h2>");
            html.Append($"<p>{(DateClientSent == DateTime.MinValue ? DateModified : DateClientSent):yyyy/MM/dd}</p>");
            if (customer != null)
            {
                html.Append("<p>" + string.Join("<br>", new[] { customer.Name, customer.Email, address.Street1, address.Street2, $"{address.Locality} {address.RegionCode} {address.PostalCode}".Trim() }
                    .Where(t => !string.IsNullOrWhiteSpace(t)).Select(System.Web.HttpUtility.HtmlEncode)) + "</p>");
            }
            html.Append(CartSummaryHtml);
            if (PaymentMode != null && Enum.TryParse(PaymentMode, out PaymentMethod method))
            {
                html.Append($"<p>{Translation.GetText("PaymentMode")}: {PaymentModeUtil.ToString(method)}</p>");
            }
            return html.Append("</div>").ToString();
        }

        public static InternetOrder Select(int id) => _table.Get(id);

        /// <summary>The orders of that status (of that customer when not 0), at most limit of them, the newest.</summary>
        public static List<InternetOrder> FindByStatus(InternetOrderStatus status, int limit, int idCustomer) =>
            (idCustomer == 0 ? _table.FindByStatus(status) : _table.FindBy(idCustomer, status)).OrderByDescending(o => o.Id).Take(limit).ToList();

        public static List<InternetOrder> FindByCustomer(int idCustomer, InternetOrderStatus status) =>
            _table.FindBy(idCustomer, status);

        public DateTime DateCreated { get; set; }

        /// <summary>The orders sent by the customers that no store has served yet (status New).</summary>
        public static List<InternetOrder> FindReservations() => _table.FindByStatus(InternetOrderStatus.New);

        /// <summary>Every order of the status.</summary>
        public static List<InternetOrder> FindByStatus(InternetOrderStatus status) => _table.FindByStatus(status);

        /// <summary>Gives each message or note without a tag its own, by which it can be deleted; true when one was given.</summary>
        public bool EnsureAllMessagesOrNotesHaveTag()
        {
            var untagged = (MessagesOrNotes ?? new List<MessageOrNote>()).Where(m => string.IsNullOrEmpty(m.Tag)).ToList();
            untagged.ForEach(m => m.Tag = Guid.NewGuid().ToString("N"));
            return untagged.Count > 0;
        }

        public bool IsAlreadyConfirmed() => Status != InternetOrderStatus.WaitingPayment;

        /// <summary>The order as a point-of-sale transaction (a sale, its lines at the order's prices and taxes, its payments), not saved.</summary>
        public Transaction ToTransaction()
        {
            var transaction = new Transaction
            {
                Type = Type, IdCustomer = IdCustomer, IdStore = IdStore, IdInternetOrder = Id, IsWeb = SourceWeb, DateCreated = DateTime.Now,
                DeliveryOption = Delivery, ShippingAddress = ShippingAddress, ShippingCost = ShippingCost, PreparationFee = PreparationFee,
                GlobalDiscount = GlobalDiscount, AmountPayWithPoints = AmountPayWithPoints, Tax1 = Tax1, Tax2 = Tax2, Total = Total,
                Payment = Payments ?? new Payments(), Notes = Notes,
            };
            foreach (var orderLine in Lines)
            {
                var line = transaction.AddLine(orderLine.Product, orderLine.Qty);
                var tax = Tax.Cache(orderLine.Product?.TaxCode ?? Transaction.DefautTax);
                line.UnitPrice = orderLine.UnitPrice;
                line.UnitPriceOverrided = orderLine.UnitPriceOverrided;
                line.SubTotal = orderLine.SubTotal;
                line.Tax1 = Math.Round(line.SubTotal * (tax?.Rate1 ?? 0) / 100, 2);
                line.Tax2 = Math.Round(line.SubTotal * (tax?.Rate2 ?? 0) / 100, 2);
            }
            return transaction;
        }

        /// <summary>The billing address, the customer's when the order has none yet.</summary>
        public Address GetBillingAddress() => BillingAddress ?? (BillingAddress = Customer?.GetBillingAddress() ?? new Address());

        public Address GetShippingAddress() => ShippingAddress ?? (ShippingAddress = new Address());

        /// <summary>The store that serves the order; the cookies remember the visitor's choice.</summary>
        public void SetStore(int idStore, CookieManagement cookies = null)
        {
            IdStore = idStore;
            cookies?.SetStore(idStore);
        }

        /// <summary>Adds the quantity of the product: to its line when the order has one, else on a new line at its price for the order (with its promotion).</summary>
        public void AddItem(Product product, decimal qty)
        {
            var line = Lines.FirstOrDefault(l => l.IdProduct == product.Id);
            if (line == null)
            {
                Lines.Add(new OrderLine { IdProduct = product.Id, Product = product, Qty = qty, UnitPrice = GetPriceOf(product) });
            }
            else
            {
                line.Qty += qty;
            }
        }

        /// <summary>Finds each line's product again and prices the lines of a cart at the product's price for the order (with its promotion).</summary>
        public void Recalculate()
        {
            var products = GlobalDb.DefaultNotNull.Products;
            foreach (var line in Lines)
            {
                line.Product = products.Get(line.IdProduct);
                if (line.Product != null && Status == InternetOrderStatus.WaitingPayment)
                {
                    line.UnitPrice = GetPriceOf(line.Product);
                }
            }
        }

        public void Save(string reason)
        {
            DateModified = DateTime.Now;
            if (DateCreated == DateTime.MinValue)
            {
                DateCreated = DateModified;
            }
            _table.Upsert(this);
            Pos.LogFile.Log("orders", $"#{Id} {reason}");
        }

        /// <summary>The customer's language when ordering.</summary>
        public string Lang { get; set; }
        /// <summary>A web order is a sale.</summary>
        [JsonIgnore]
        public TransactionType Type => TransactionType.Sales;
        /// <summary>Rebate on the whole order, before taxes.</summary>
        public decimal GlobalDiscount { get; set; }
        /// <summary>The part paid with loyalty points.</summary>
        public decimal AmountPayWithPoints { get; set; }
        public decimal PreparationFee { get; set; }
        [JsonIgnore]
        public bool HasPreparationFee => PreparationFee != 0;
        /// <summary>The security deposit the customer paid when reserving.</summary>
        public decimal SecurityDepositMade { get; set; }
        /// <summary>The employee the order is given to.</summary>
        public string AssignedTo { get; set; }
        public List<MessageOrNote> MessagesOrNotes { get; set; }
        /// <summary>The customer's signature of the order, when they signed it.</summary>
        public Signature Signature { get; set; }

        /// <summary>The lines, the shipping and the fees, less the rebate and the points: before taxes.</summary>
        [JsonIgnore]
        public decimal SubTotal => SubTotalItem + ShippingCost + PreparationFee - GlobalDiscount - AmountPayWithPoints;

        /// <summary>The federal part of Taxes (each line at its product's code, the shipping at the standard taxes).</summary>
        [JsonIgnore]
        public decimal Tax1 => Math.Round((Lines.Sum(l => l.Qty * l.UnitPrice * (Tax.Cache(l.Product?.TaxCode ?? Transaction.DefautTax)?.Rate1 ?? 0))
            + ShippingCost * (Tax.Cache(Transaction.DefautTax)?.Rate1 ?? 0)) / 100, 2);

        /// <summary>The provincial part of Taxes.</summary>
        [JsonIgnore]
        public decimal Tax2 => Taxes - Tax1;

        /// <summary>The shipping cost as the order shows it.</summary>
        [JsonIgnore]
        public string ShippingText => ShippingCost.ToString("c");

        /// <summary>What the order's barcode reads: its number.</summary>
        [JsonIgnore]
        public string Barcode => IdStr;

        /// <summary>How many of its lines the store has set aside.</summary>
        [JsonIgnore]
        public string StatusItems => $"{Lines.Count(l => l.Reserved)} / {Lines.Count} " + Translation.GetText("Reserved", "réservé(s)");

        public DeliveryInfo GetDeliveryInfo() => new DeliveryInfo(Delivery);

        /// <summary>The hash of what the customer signs: the lines (product, quantity, price) and the total.</summary>
        public string ComputeSignatureHash() =>
            Oblelor.Security.UtilCrypto.ComputeMd5(JsonConvert.SerializeObject(Lines.Select(l => new { l.IdProduct, l.Qty, l.UnitPrice })) + Total);

        /// <summary>The link to its printable page, with the link's pass of the day (the e-mails carry it); with the site's address when absolute.</summary>
        public string GetUrlEmail(bool absolute) => Util.GetWebUrl(Id, absolute);

        private class DatabaseInternetOrder : DatabaseWithNotification<InternetOrder>
        {
            public DatabaseInternetOrder() : base("InternetOrder", null)
            {
            }

            public List<InternetOrder> FindBy(int idCustomer, InternetOrderStatus status) =>
                Select(" where IdCustomer = @c and Status = @s", new[] { new SqlParameter("@c", idCustomer), new SqlParameter("@s", (int)status) });

            public List<InternetOrder> FindByStatus(InternetOrderStatus status) => Select(" where Status = @s", new[] { new SqlParameter("@s", (int)status) });

            protected override Dictionary<string, object> Columns(InternetOrder obj) => new Dictionary<string, object>
            {
                ["Status"] = (int)obj.Status, ["IdCustomer"] = obj.IdCustomer == 0 ? (object)null : obj.IdCustomer, ["DateModified"] = obj.DateModified,
            };
        }
    }
}
