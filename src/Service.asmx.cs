/*
 * Exposes administrative operations as ASMX web methods over the database in Db, which the
 * constructor takes from GlobalDb.DefaultNotNull for each service instance. Most methods log any
 * exception and rethrow it, so the caller receives it as a SOAP fault. SalesReport does the most
 * work: SetStorePosFilter builds an optional store and point-of-sale clause, and the query sums
 * order lines per product, unit price and customer. Rows are then filtered by category and
 * customer group and merged in a dictionary keyed by the IdProductPrice struct.
 */
using Oblelor;
using Oblelor.Database;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Services;
using WebSite;

[WebService(Namespace = "http://pos.example/",
    Description = "POS Web Service")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class Service : WebService
{
    IDatabase Db;
    public Service()
    {
        this.Db = GlobalDb.DefaultNotNull;
    }

    [WebMethod(Description = "Upload error file to the server", EnableSession = false)]
    public void ErrorPush(string errors, string identification)
    {
        var errorFolder = Server.MapPath("/App_Data/Logs/error-client/");
        if (!Directory.Exists(errorFolder))
            Directory.CreateDirectory(errorFolder);

        // The random suffix lowers the chance that two reports from the same identification
        // overwrite each other. Characters that are invalid in file names are replaced with
        // underscores, so "pos/1" becomes "pos_1".
        var fileName = string.Format("log-{0}_{1}.txt", identification, Util.Rnd.Next(1000));
        foreach (var invalidChar in Path.GetInvalidFileNameChars())
            fileName = fileName.Replace(invalidChar, '_');

        File.WriteAllText(Path.Combine(errorFolder, fileName), errors, Encoding.UTF8);

        ExceptionLog.SendErrorEmail("Log report of " + identification, errors);
    }

    [WebMethod(Description = "Move a category")]
    public bool CategoryMove(int idCatToMove, int idCatNewRoot)
    {
        try
        {
            var cat = Db.Categories.Get(idCatToMove);
            // Returns false when the category does not exist or already has that parent; otherwise
            // it reparents the category and returns true.
            if (cat == null || cat.IdParent == idCatNewRoot)
                return false;

            cat.IdParent = idCatNewRoot;
            cat.Save();

            // Every product's cache is reset, so none keeps data from before the move; the cost
            // grows with the size of the catalog.
            var allProducts = Product.FindAll(false);
            foreach (var product in allProducts)
            {
                product.ResetCaching();
            }

            return true;
        }
        catch (Exception ex)
        {
            ExceptionLog.Log("Web service", ex);
            throw;
        }
    }

    [WebMethod(Description = "Add a new pos")]
    public void AddPos(string name, int idStore)
    {
        try
        {
            var pos = new PointOfSale();
            pos.Name = name;
            pos.IdStore = idStore;

            pos.Save();
            // Broadcast runs only after Save returns, so a save that throws announces nothing.
            CommunicationServer.Current.Broadcast(pos);
        }
        catch (Exception ex)
        {
            ExceptionLog.Log("Web service", ex);
            throw;
        }
    }

    /// <summary>
    /// Appends "(idStore = a or idStore = b)" and then, joined by " and ", "(idPos = ...)"; a null
    /// or empty array adds nothing. For example, stores [1,2] and pos [5] give "(idStore = 1 or
    /// idStore = 2) and (idPos = 5)".
    /// </summary>
    private static void SetStorePosFilter(StringBuilder sbWhereClause, int[] idStores, int[] idPos)
    {
        if (idStores != null && idStores.Length > 0)
        {
            sbWhereClause.Append("(");
            bool first = true;
            foreach (var idStore in idStores)
            {
                if (!first)
                    sbWhereClause.Append(" or ");

                sbWhereClause.AppendFormat("idStore = {0}", idStore);
                first = false;
            }
            sbWhereClause.Append(")");
        }

        if (idPos != null && idPos.Length > 0)
        {
            // Checking the builder's length adds " and " only when a store clause came first.
            if (sbWhereClause.Length > 0)
                sbWhereClause.Append(" and ");

            sbWhereClause.Append("(");
            bool first = true;
            foreach (var item in idPos)
            {
                if (!first)
                    sbWhereClause.Append(" or ");

                sbWhereClause.AppendFormat("idPos = {0}", item);
                first = false;
            }
            sbWhereClause.Append(")");
        }
    }

    [WebMethod(Description = "Add a tracking code for shipping purpose")]
    public string ShipOrder(int idOrder, string trackingCode, bool sendEmail)
    {
        try
        {
            // Stores the tracking code, then optionally emails the customer. It returns null when
            // no email is sent or sending succeeds, and returns an error text only when sending
            // fails.
            var order = new Pos.Shared.Transaction(idOrder);
            order.SetShippingTracking(trackingCode);

            if (!sendEmail || order.IdCustomer == 0)
                return null;

            var customer = order.Customer;
            if (string.IsNullOrEmpty(customer?.Email))
                return null;

            // The order URL is URL-encoded because it is itself a URL whose separators would
            // otherwise split this query string.
            var url = $"OrderShipped.aspx?tracking={trackingCode}&idCustomer={customer.Id}&orderUrl={HttpUtility.UrlEncode(order.GetWebUrl(true))}";

            var result = SendEmail.SendToCustomer(url, customer, out var reason, false, order.Store?.EmailCustomers);
            if (result != SendMailStatus.Sended)
                return $"Error lors de l'envoie du email {result} {reason}";

            return null;
        }
        catch (Exception ex)
        {
            ExceptionLog.Log("Web service", ex);
            throw;
        }
    }

    /// <summary>
    /// Dictionary key that pairs a product id with a unit price, so the same product sold at two
    /// prices stays on two report lines. Equality compares both fields, and the hash multiplies the
    /// id by 397 and xors in the price hash; unchecked lets the multiplication wrap instead of
    /// throwing.
    /// </summary>
    public struct IdProductPrice
    {
        public int IdProduct;
        public decimal Price;

        public bool Equals(IdProductPrice other)
        {
            return IdProduct == other.IdProduct && Price == other.Price;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (IdProduct * 397) ^ Price.GetHashCode();
            }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is IdProductPrice))
                return false;
            return Equals((IdProductPrice)obj);
        }

        public static bool operator ==(IdProductPrice left, IdProductPrice right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(IdProductPrice left, IdProductPrice right)
        {
            return !(left == right);
        }
    }

    [WebMethod(Description = "Return the sales report for a period of time")]
    public List<ProductQtyValue> SalesReport(int[] idStores, int[] idPos, DateTime dateFrom, DateTime dateTo,
                                             int idCatFilter, int idGroupFilter)
    {
        try
        {
            // Returns one line per product and unit price, with the total quantity sold between
            // dateFrom and dateTo, both inclusive.
            var lines = new Dictionary<IdProductPrice, int>();
            var sbWhereClause = new StringBuilder();

            SetStorePosFilter(sbWhereClause, idStores, idPos);
            // The leading " and " attaches the filter to the fixed conditions; with no filter the
            // placeholder stays empty.
            if (sbWhereClause.Length > 0)
                sbWhereClause.Insert(0, " and ");

            using (var cn = Sql.GetConnection())
            {
                // Grouping by UnitPrice and idCustomer as well as by product gives one row per
                // buyer, so the group filter can test each customer; those rows are merged again
                // below.
                SqlCommand cmd = new SqlCommand(
                    string.Format(@"
select OrderLine.idproduct, sum(OrderLine.SubTotal), sum(qty) salesQty, [order].idCustomer
from OrderLine (nolock)
inner join [Order] (nolock) on OrderLine.idOrder = [Order].id
where [Order].Type = 1 and DateCreated >= @pDateFrom and DateCreated <= @pDateTo and type = 1 and qty != 0 {0}
group by idProduct, UnitPrice, idCustomer", sbWhereClause), cn);

                cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = dateFrom;
                cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = dateTo;

                // CloseConnection closes the connection when the reader closes, and the using
                // block disposes it at the end either way.
                var dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                while (dr.Read())
                {
                    // Products missing from the cache are kept; products that are found are
                    // skipped unless IdCategoriesComplete contains the filter.
                    if (idCatFilter != 0)
                    {
                        var product = Product.Cache((int)dr[0]);
                        if (product != null && !product.IdCategoriesComplete.Contains(idCatFilter))
                            continue;
                    }

                    if (idGroupFilter != 0)
                    {
                        var idCustomer = dr["idCustomer"].DbNullToInt();
                        // Rows whose idCustomer reads as 0 are dropped, as are customers outside
                        // the group.
                        if (idCustomer == 0) continue;

                        var customer = Db.Customers.Get(idCustomer);
                        if (customer?.IsPartOfGroup(idGroupFilter) != true)
                            continue;
                    }

                    var idProduct = (int)dr[0];
                    // sum(qty) arrives as a decimal and is truncated to int. The summed subtotal
                    // divided by that quantity gives the unit price, so 30.00 over 3 gives 10.00
                    // and -20.00 over -2 gives 10.00. The check skips the division when the sum is
                    // 0 or 1.
                    var qty = (int)(decimal)dr[2];

                    var price = (decimal)dr[1];
                    if (qty != 0 && qty != 1)
                    {
                        price = price / qty;
                    }

                    var key = new IdProductPrice
                    {
                        IdProduct = idProduct,
                        Price = price
                    };

                    // Rows from different customers with the same product and price collapse here
                    // into one quantity.
                    if (lines.ContainsKey(key))
                    {
                        lines[key] += qty;
                    }
                    else
                    {
                        lines.Add(key, qty);
                    }
                }

            }

            var lst = new List<ProductQtyValue>();
            foreach (KeyValuePair<IdProductPrice, int> line in lines)
            {
                var l = new ProductQtyValue();
                l.IdProduct = line.Key.IdProduct;
                // Value holds the unit price, not the line total.
                l.Value = line.Key.Price;
                l.Qty = line.Value;

                lst.Add(l);
            }

            return lst;
        }
        catch (Exception ex)
        {
            ExceptionLog.Log("Web service", ex);
            throw;
        }
    }

    [WebMethod(Description = "Change the InternetOrder Assigned to")]
    public void InternetOrderUpdateAssignedTo(int idInternetOrder, string assignedTo)
    {
        try
        {
            var order = InternetOrder.Select(idInternetOrder);
            // A missing order throws, and the catch logs and rethrows it to the caller; Save
            // records a note that names the new assignee.
            if (order == null)
                throw new Exception("Internet Order #" + idInternetOrder + " not found");

            order.AssignedTo = assignedTo;
            order.Save(string.Format("Change assigned to {0}", assignedTo));
        }
        catch (Exception ex)
        {
            ExceptionLog.Log("Web service", ex);
            throw;
        }
    }

    [WebMethod(Description = "Get list of transaction for a gift certificate")]
    public List<GiftTransaction> GetGiftCardTransaction(string number)
    {
        try
        {
            return GiftTransaction.Find(number);
        }
        catch (Exception ex)
        {
            ExceptionLog.Log("Web service", ex);
            throw;
        }
    }

    #region Settings update

    [WebMethod(Description = "Update a single setting information")]
    public void SettingsUpdate(string key, string value)
    {
        try
        {
            Settings.Current.Update(key, value);
        }
        catch (Exception ex)
        {
            ExceptionLog.Log("Web service", ex);
            throw;
        }
    }

    #endregion
}
