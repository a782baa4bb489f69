using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;
using Oblelor;
using WebSite;

namespace Pos.Shared
{
    /// <summary>
    /// A transaction of the point of sale or of the web site (a sale, a receipt of goods, a
    /// transfer...), as the point of sale saves it: a row of [Order] (the columns that queries
    /// name, and its data in JSON) and its lines in OrderLine (the same).
    /// </summary>
    public class Transaction : StandardObject
    {
        /// <summary>Tax code of a taxable sale: the standard taxes.</summary>
        public const char DefautTax = 'S';

        public TransactionType Type { get; set; }
        public int IdStore { get; set; }
        public int IdPOS { get; set; }
        public int IdCustomer { get; set; }
        /// <summary>When it was made: by default, the moment the object is created.</summary>
        public DateTime DateCreated { get; set; } = DateTime.Now;
        /// <summary>Made on the web site rather than at a store's counter.</summary>
        public bool IsWeb { get; set; }
        public int IdInternetOrder { get; set; }
        /// <summary>The store a transfer goes to.</summary>
        public int IdStoreTransferTo { get; set; }
        /// <summary>On goods received from another store (TransfertIn): the transfer (Transfer) they came by; its goods are no longer in transfer.</summary>
        public int IdTransferReceived { get; set; }
        public string Notes { get; set; }
        /// <summary>The key the transaction was committed under.</summary>
        public Guid IdCommit { get; set; }
        /// <summary>Name of the employee who made it.</summary>
        public string Employee { get; set; }
        /// <summary>The customer's tax code (province, exemption).</summary>
        public char TaxCode { get; set; } = DefautTax;
        public decimal ShippingCost { get; set; }
        public decimal PreparationFee { get; set; }
        /// <summary>The part of the total paid with loyalty points.</summary>
        public decimal AmountPayWithPoints { get; set; }
        public decimal Tax1 { get; set; }
        public decimal Tax2 { get; set; }
        public decimal Total { get; set; }
        /// <summary>How it was paid; empty for a transaction saved without payment.</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Payments Payment { get; set; } = new Payments();

        public Transaction()
        {
        }

        /// <summary>The transaction of that id, without its lines (LoadLines reads them); an empty one when there is none.</summary>
        public Transaction(int id)
        {
            var data = Sql.ExectScalar("select data from [Order] where id = @id", new SqlParameter("@id", id)) as byte[];
            if (data != null)
            {
                JsonConvert.PopulateObject(System.Text.Encoding.UTF8.GetString(data), this);
                Id = id;
            }
        }

        public TransactionExt Ext { get; set; } = new TransactionExt();
        public DeliveryOption DeliveryOption { get; set; } = DeliveryOption.NONE;
        public Address ShippingAddress { get; set; }
        /// <summary>The carrier's tracking number (of an account payable: the supplier's invoice number).</summary>
        public string ShippingTracking { get; set; }
        /// <summary>The employee who billed, when not the one who served.</summary>
        public string BilledBy { get; set; }
        /// <summary>Loyalty points the sale gave, the points it used, and the customer's balance before it.</summary>
        public int Stamps { get; set; }
        public int StampsUsed { get; set; }
        public int StampsBalanceBefore { get; set; }
        /// <summary>Rebate on the whole transaction, before taxes.</summary>
        public decimal GlobalDiscount { get; set; }

        /// <summary>The lines less the rebate and the points, plus the fees and the shipping: before taxes.</summary>
        [JsonIgnore]
        public decimal SubTotal => SubTotalItem - GlobalDiscount - AmountPayWithPoints + PreparationFee + ShippingCost;

        [JsonIgnore]
        public int NbItems => (int)Lines.Sum(l => l.Qty);

        /// <summary>Total of the lines before taxes, leaving out the gift cards and the security deposits.</summary>
        [JsonIgnore]
        public decimal SubTotalItemNoGiftCardNoSecurityDeposit => Lines.Where(l => l.ProductCode != "DepotSecurite" && l.Product?.IsGiftCard != true).Sum(l => l.SubTotal);

        /// <summary>Reads the lines when they are not read yet, and gives the transaction its Ext when it has none, so that the amounts computed from them hold.</summary>
        public void EnsureExtCalculated()
        {
            if (Lines.Count == 0 && Id != 0)
            {
                LoadLines();
            }
            if (Ext == null)
            {
                Ext = new TransactionExt();
            }
            Ext.GiftCardSold = Lines.Where(l => l.Product?.IsGiftCard == true).Sum(l => l.SubTotal);
            Ext.SecurityDepositSold = Lines.Where(l => l.ProductCode == "DepotSecurite" && l.Qty > 0).Sum(l => l.SubTotal);
        }

        /// <summary>Sales without taxes nor gift cards and security deposits, with the shipping and preparation fees, less the points used (as the sales report counts them).</summary>
        [JsonIgnore]
        public decimal NetSales
        {
            get
            {
                EnsureExtCalculated();
                return SubTotalItemNoGiftCardNoSecurityDeposit - AmountPayWithPoints + PreparationFee + ShippingCost;
            }
        }

        /// <summary>The employee who served (Employee).</summary>
        [JsonIgnore]
        public string ServedByEmployeeBy => Employee;

        /// <summary>A sale of nothing but a reservation's security deposit.</summary>
        [JsonIgnore]
        public bool IsSecurityDepositOnly => Lines.Any() && Lines.All(l => l.ProductCode == "DepotSecurite");

        /// <summary>What the receipt's barcode reads: the transaction's number.</summary>
        [JsonIgnore]
        public string Barcode => Id.ToString();

        /// <summary>Canada Post's page of the tracking number.</summary>
        [JsonIgnore]
        public string ShippingTrackingUrl => "https://www.canadapost-postescanada.ca/track-reperage/" + Translation.Lang + "#/details/" + ShippingTracking;

        [JsonIgnore]
        public Customer Customer => IdCustomer == 0 ? null : GlobalDb.DefaultNotNull.Customers.Get(IdCustomer);

        [JsonIgnore]
        public Store Store => GlobalDb.DefaultNotNull.Stores.Cache(IdStore);

        /// <summary>Records the shipping tracking number (the transaction's data only, its lines stay).</summary>
        public void SetShippingTracking(string trackingCode)
        {
            ShippingTracking = trackingCode;
            Sql.ExectSql("update [Order] set data = @data where id = @id", new[]
            {
                new SqlParameter("@data", System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this))), new SqlParameter("@id", Id),
            });
        }

        public Address GetShippingAddress() => ShippingAddress;

        public DeliveryInfo GetDeliveryInfo() => new DeliveryInfo(DeliveryOption);

        /// <summary>The customer's transactions.</summary>
        public static List<Transaction> Find(int idCustomer) => FindByCustomer(idCustomer);

        /// <summary>The lines, once LoadLines has read them.</summary>
        [JsonIgnore]
        public List<TransactionLine> Lines { get; set; } = new List<TransactionLine>();

        /// <summary>Total of the lines, before taxes.</summary>
        [JsonIgnore]
        public decimal SubTotalItem => Lines.Sum(l => l.SubTotal);

        /// <summary>The page of the printable transaction, with its link's pass of the day.</summary>
        public string GetWebUrl(bool absolute)
        {
            var url = "/POSViewOrder.aspx?trans=1&id=" + Id + "&p=" + Oblelor.Security.UtilCrypto.ComputeMd5((Id + DateTime.Now.DayOfYear).ToString()).Substring(0, 10);
            return absolute ? UtilUrl.ToAbsoluteUrl(url) : url;
        }

        /// <summary>Reads the lines of the transaction, with their products.</summary>
        public void LoadLines()
        {
            Lines = new List<TransactionLine>();
            using (var conn = Sql.GetConnection())
            using (var reader = Sql.CreateCommand(conn, "select data, id, InvBefore from OrderLine where idOrder = @id order by id", new SqlParameter("@id", Id)).ExecuteReader())
            {
                while (reader.Read())
                {
                    var line = ReadLine(reader[0]);
                    line.Id = reader.GetInt32(1);
                    line.InvBefore = Sql.DbNullToDecimal(reader[2]);
                    Lines.Add(line);
                }
            }
        }

        /// <summary>The line of its data in OrderLine, with its product.</summary>
        internal static TransactionLine ReadLine(object data)
        {
            var line = JsonConvert.DeserializeObject<TransactionLine>(System.Text.Encoding.UTF8.GetString((byte[])data));
            line.Product = Product.Cache(line.IdProduct);
            return line;
        }

        /// <summary>Adds the quantity of the product to its line of the transaction (a new line the first time).</summary>
        public TransactionLine AddLine(Product product, decimal qty)
        {
            var line = Lines.FirstOrDefault(l => l.IdProduct == product.Id);
            if (line == null)
            {
                line = new TransactionLine { IdProduct = product.Id, ProductCode = product.Code, TaxCode = product.TaxCode, Desc = product.TitleFull, Product = product };
                Lines.Add(line);
            }
            line.Qty += qty;
            return line;
        }

        /// <summary>Saves the transaction and its lines.</summary>
        public void Save()
        {
            var data = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
            var parameters = new[]
            {
                new SqlParameter("@type", (int)Type), new SqlParameter("@c", IdCustomer == 0 ? (object)DBNull.Value : IdCustomer),
                new SqlParameter("@s", IdStore), new SqlParameter("@p", IdPOS), new SqlParameter("@d", SqlDbType.DateTime2) { Value = DateCreated },
                new SqlParameter("@data", data), new SqlParameter("@id", Id),
            };
            if (Id == 0)
            {
                MoveStock();
                Id = Convert.ToInt32(Sql.ExectScalar("insert into [Order] (type, IdCustomer, idStore, idPos, DateCreated, data) values (@type, @c, @s, @p, @d, @data); select SCOPE_IDENTITY()", parameters));
            }
            else
            {
                Sql.ExectSql("update [Order] set type = @type, IdCustomer = @c, idStore = @s, idPos = @p, DateCreated = @d, data = @data where id = @id; delete from OrderLine where idOrder = @id", parameters);
            }
            foreach (var line in Lines)
            {
                Sql.ExectSql("insert into OrderLine (idOrder, idProduct, Qty, UnitPrice, SubTotal, tax1, tax2, Cost, InvBefore, data) values (@o, @p, @q, @u, @s, @t1, @t2, @cost, @inv, @data)", new[]
                {
                    new SqlParameter("@inv", line.InvBefore), new SqlParameter("@o", Id), new SqlParameter("@p", line.IdProduct), new SqlParameter("@q", line.Qty), new SqlParameter("@u", line.UnitPrice),
                    new SqlParameter("@s", line.SubTotal), new SqlParameter("@t1", line.Tax1), new SqlParameter("@t2", line.Tax2),
                    new SqlParameter("@cost", (object)line.Cost ?? DBNull.Value), new SqlParameter("@data", System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(line))),
                });
            }
        }

        /// <summary>
        /// A new transaction moves the stock of its store: each line takes its quantity out of the
        /// product's (a negative line puts it in) and keeps the quantity it found (InvBefore). Orders
        /// to suppliers, bills, cost changes, petty cash and returns not put back move none.
        /// </summary>
        private void MoveStock()
        {
            if (Type == TransactionType.None || Type == TransactionType.PettyCash || Type == TransactionType.SupplierOrder || Type == TransactionType.AccountPayable
                || Type == TransactionType.CostChange || Type == TransactionType.ReturnTaken)
            {
                return;
            }
            foreach (var line in Lines.Where(l => l.IdProduct != 0))
            {
                var product = line.Product;
                if (product != null && product.Type != ProductType.Service)
                {
                    var inventory = product.GetInventoryForStore(IdStore);
                    line.InvBefore = inventory.Qty;
                    inventory.Qty -= line.Qty;
                    product.Save();
                }
            }
        }

        /// <summary>Saves under its own id a transaction that is not in the table (one put back from the deleted objects), with its lines.</summary>
        public void SaveInsert()
        {
            Sql.ExectScalar("SET IDENTITY_INSERT [Order] ON; insert into [Order] (id) values (@id)", new SqlParameter("@id", Id));
            Save();
        }

        /// <summary>The transactions of the type made from (included) to (excluded), at the given stores or (none given) all of them.</summary>
        public static List<Transaction> FindByDate(DateTime from, DateTime to, TransactionType type, IEnumerable<int> idStores = null) =>
            Find(0, idStores?.Any() == true ? idStores.ToArray() : null, null, 0, 0, null, from, to, 0, type, 0, TransactionSearchOptions.None);

        /// <summary>The transactions of the type made at the store since the date, the newest first.</summary>
        public static List<Transaction> FindSinceDate(DateTime since, TransactionType type, int idStore) =>
            Enumerable.Reverse(Find(0, new[] { idStore }, null, 0, 0, null, since, DateTime.MaxValue, 0, type, 0, TransactionSearchOptions.None)).ToList();

        /// <summary>The transfers made from (included) to (excluded) by the store idStoreFrom to the store idStoreTo, with their lines.</summary>
        public static List<Transaction> FindTransfer(DateTime from, DateTime to, int idStoreFrom, int idStoreTo)
        {
            var transfers = FindByDate(from, to, TransactionType.Transfer, new[] { idStoreFrom }).Where(t => t.IdStoreTransferTo == idStoreTo).ToList();
            transfers.ForEach(t => t.LoadLines());
            return transfers;
        }

        /// <summary>All the transactions of the customer.</summary>
        public static List<Transaction> FindByCustomer(int idCustomer) =>
            Find(0, null, null, 0, 0, null, DateTime.MinValue, DateTime.MaxValue, idCustomer, TransactionType.None, 0, TransactionSearchOptions.None);

        /// <summary>
        /// Find, also keeping only the transactions with a line of a product of the categories, of
        /// that internet order (reservation), with the text searched in their notes, employee,
        /// shipping tracking or customer's name.
        /// </summary>
        public static List<Transaction> Find(int id, IEnumerable<int> idStores, IEnumerable<int> idPoss, decimal amount1, decimal amount2, int[] idProducts,
            DateTime from, DateTime to, int idCustomer, TransactionType type, int limit, TransactionSearchOptions options, int[] idCategories, int idReservation, string search)
        {
            if (idCategories != null)
            {
                var inCategories = Product.FindAll().Where(p => p.IdCategoriesComplete.Overlaps(idCategories)).Select(p => p.Id);
                idProducts = (idProducts == null ? inCategories : inCategories.Intersect(idProducts)).ToArray();
            }
            var filtered = idReservation != 0 || !string.IsNullOrWhiteSpace(search);
            var list = Find(id, idStores?.ToArray(), idPoss?.ToArray(), amount1, amount2, idProducts, from, to, idCustomer, type, filtered ? 0 : limit, options);
            if (!filtered)
            {
                return list;
            }
            bool Has(string text) => text != null && text.IndexOf(search.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
            var found = list.Where(t => (idReservation == 0 || t.IdInternetOrder == idReservation)
                && (string.IsNullOrWhiteSpace(search) || Has(t.Notes) || Has(t.Employee) || Has(t.ShippingTracking) || Has(t.Customer?.Name)));
            return (limit > 0 ? found.Take(limit) : found).ToList();
        }

        /// <summary>
        /// The transactions that match each filter given: the id, the stores, the points of sale,
        /// a total between amount1 and amount2, a line of the products, created from (included)
        /// to (excluded), the customer, the type (None: any); at most limit of them (0: all),
        /// oldest first.
        /// </summary>
        public static List<Transaction> Find(int id, int[] idStores, int[] idPoss, decimal amount1, decimal amount2, int[] idProducts,
            DateTime from, DateTime to, int idCustomer, TransactionType type, int limit, TransactionSearchOptions options)
        {
            var where = new List<string>();
            var parameters = new List<SqlParameter>();
            void Add(string condition, string name, object value, SqlDbType dbType = SqlDbType.Int)
            {
                where.Add(condition);
                parameters.Add(new SqlParameter(name, dbType) { Value = value });
            }
            if (id != 0) Add("id = @id", "@id", id);
            if (idCustomer != 0) Add("IdCustomer = @c", "@c", idCustomer);
            if (type != TransactionType.None) Add("type = @type", "@type", (int)type);
            if (from > DateTime.MinValue) Add("DateCreated >= @from", "@from", from, SqlDbType.DateTime2);
            if (to < DateTime.MaxValue) Add("DateCreated < @to", "@to", to, SqlDbType.DateTime2);
            string In(int[] ids) => string.Join(",", ids.Select(i => { var name = "@in" + parameters.Count; parameters.Add(new SqlParameter(name, SqlDbType.Int) { Value = i }); return name; }).DefaultIfEmpty("-1"));
            if (idStores != null) where.Add("idStore in (" + In(idStores) + ")");
            if (idPoss != null) where.Add("idPos in (" + In(idPoss) + ")");
            if (idProducts != null) where.Add("id in (select idOrder from OrderLine where idProduct in (" + In(idProducts) + "))");
            // The amounts are in the data: with an amount range, the limit counts the rows kept, not the rows read.
            var byAmount = amount1 != 0 || amount2 != 0;
            if (limit > 0 && !byAmount) parameters.Add(new SqlParameter("@limit", SqlDbType.Int) { Value = limit });
            var sql = "select " + (limit > 0 && !byAmount ? "top (@limit) " : "") + "id, data from [Order]" + (where.Count == 0 ? "" : " where " + string.Join(" and ", where)) + " order by DateCreated, id";
            var list = new List<Transaction>();
            using (var conn = Sql.GetConnection())
            using (var reader = Sql.CreateCommand(conn, sql, parameters.ToArray()).ExecuteReader())
            {
                while (reader.Read())
                {
                    var transaction = JsonConvert.DeserializeObject<Transaction>(System.Text.Encoding.UTF8.GetString((byte[])reader[1]));
                    transaction.Id = reader.GetInt32(0);
                    if (!byAmount || transaction.Total >= amount1 && transaction.Total <= amount2)
                    {
                        list.Add(transaction);
                        if (list.Count == limit)
                        {
                            break;
                        }
                    }
                }
            }
            return list;
        }
    }
}
