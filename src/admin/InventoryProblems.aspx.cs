/*
 * Builds an HTML report that replays a product's order lines store by store and flags where stored
 * inventory-before values, or the final stored quantity, disagree with a running total, optionally
 * writing corrections back. ComputeProblem(int) streams the lines, carries the running inventory
 * in curInv and writes rows into _sbStore. WriteValue renders each compared number. WriteSummary
 * closes a store's table, compares the total with the product's stored quantity and moves the
 * block into _sbProduct. The builders and the error counter are instance fields reset at the start
 * of each product.
 */
using Oblelor;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;
using WebSite;

namespace WebSite.Admin
{
    public partial class InventoryProblems : AdminPage
    {
        #region Private fields

        private readonly StringBuilder _sbProduct = new StringBuilder();
        /// <summary>
        /// Holds the table for the store being read. StringBuilder.Append(StringBuilder) copies its
        /// text into _sbProduct, so clearing it for the next store keeps what was already moved.
        /// </summary>
        private readonly StringBuilder _sbStore = new StringBuilder();

        private HashSet<int> _idProducts;
        private HashSet<int> _idStoresFilter;
        /// <summary>
        /// When set, mismatches are written back: order-line values unless _fixInventory is also
        /// set, and the store's stored quantity in WriteSummary.
        /// </summary>
        private bool _fix;
        private bool _fixInventory;
        /// <summary>
        /// Raised only by WriteValue calls with countAsError, which means by the summary row. It
        /// decides whether the fix link is shown and whether the store block is kept.
        /// </summary>
        private int _nbErrorForCurrentStore;
        #endregion

        /// <summary>
        /// One selected product gets its full report, several get only their encoded titles joined
        /// by line breaks, and no selection gives null.
        /// </summary>
        protected string ComputeProblem()
        {
            if (_idProducts != null)
            {
                if (_idProducts.Count == 1)
                    return ComputeProblem(_idProducts.First());
                else
                    return string.Join("<br>", _idProducts.Select(id => System.Web.HttpUtility.HtmlEncode(Product.Cache(id).Title)));
            }
            return null;
        }
        protected string ComputeProblem(int idProduct)
        {
            var p = Product.Cache(idProduct);
            if (p == null)
            {
                UserMessage.AddMessage(MsgCategory.Error, "Produit non trouvé", "Produit effacé?");
                return null;
            }

            if (p.Type == ProductType.Service)
                return "Produit sans inventaire";

            // These fields still hold the previous product's output, so they are cleared here.
            _sbProduct.Clear();
            _sbStore.Clear();
            _nbErrorForCurrentStore = 0;

            using (var c = Sql.GetConnection())
            {
                // Ordering by store and then by order line id delivers each store's lines as one
                // group, which the store-change check and the running total depend on. Only lines
                // from the last 732 days are read.
                string sql = $@"select [order].id, [order].[IsRestockFromATransfer], idStore, idPOS, type, Qty, InvBefore, DateCreated,  orderline.id as orderlineId from OrderLine (nolock)
inner join [Order] on [order].id = orderline.idorder
where idProduct = @pIdProduct and datecreated > @pDate and idstore in ({string.Join(",", _idStoresFilter)})
order by [order].idStore, orderline.id ";

                var cmd = new System.Data.SqlClient.SqlCommand(sql, c);
                cmd.Parameters.Add("@pIdProduct", System.Data.SqlDbType.Int).Value = idProduct;
                cmd.Parameters.Add("@pDate", System.Data.SqlDbType.DateTime).Value = DateTime.Today.AddDays(-732);

                int lastIdFound = -1;
                decimal curInv = 0;

                using (var r = cmd.ExecuteReader())
                {
                    if (r.HasRows)
                    {
                        while (r.Read())
                        {
                            int idStore = Sql.DbNullToInt(r["idStore"]);
                            // A new store id means the previous store is finished, so its summary
                            // is written before a new table opens. -1 means no store has been
                            // started yet.
                            if (idStore != lastIdFound)
                            {
                                if (lastIdFound != -1)
                                    WriteSummary(p, lastIdFound, curInv);
                                lastIdFound = idStore;
                                _sbStore.Clear();
                                _sbStore.Append($"<div class='store' v-if=\"activeStore.Id == {lastIdFound}\" data-name=\"{System.Web.HttpUtility.HtmlAttributeEncode(DatabaseInterface.GetStoreName(lastIdFound))}\" data-id=\"{lastIdFound}\">");
                                _sbStore.AppendFormat("<h3>{0}</h3>", System.Web.HttpUtility.HtmlEncode(DatabaseInterface.GetStoreName(lastIdFound)));
                                // The running total starts from the first line's stored value, so
                                // that line always matches.
                                curInv = Sql.DbNullToDecimal(r["InvBefore"]);
                                _sbStore.AppendFormat("<table>" +
                                    "<thead><tr><td>Date</td><td>Facture</td><td>Opération</td><td>Inventaire avant</td><td>Quantité</td><td>Inventaire après<td></td></tr></thead>");

                                _nbErrorForCurrentStore = 0;
                            }

                            decimal qty = Sql.DbNullToDecimal(r["qty"]);
                            decimal inv = Sql.DbNullToDecimal(r["InvBefore"]);
                            var type = (TransactionType)(int)r["type"];
                            // ReturnTaken lines produce no row and do not change the running
                            // total.
                            if (type != TransactionType.ReturnTaken)
                            {
                                string opType = type.ToString();
                                switch (type)
                                {
                                    case TransactionType.Sale:
                                        opType = "vente";
                                        break;
                                    case TransactionType.Adjust:
                                        opType = "ajustement";
                                        break;
                                    case TransactionType.Transfer:
                                        opType = "transfert";
                                        break;
                                    case TransactionType.Restock:
                                        opType = "réception";
                                        bool fromTransfer = Sql.DbNullToBool(r["IsRestockFromATransfer"]);
                                        if (fromTransfer)
                                            opType += " d'un transfert";
                                        break;
                                    case TransactionType.Inventory:
                                        opType = "inventaire";
                                        break;
                                }

                                DateTime dateCreated = Sql.DbNullToDateTime(r["DateCreated"]);
                                _sbStore.AppendFormat("<tr><td>{0}</td>", Util.ToString(dateCreated));
                                int id = Util.ToInt(r["id"], 0);
                                int idOrderLine = Sql.DbNullToInt(r["orderlineId"]);
                                // Quantity is shown negated, so a sale of 3 appears as -3. For
                                // inventory counts the before cell is empty; otherwise the stored
                                // value is compared with the running total without counting an
                                // error.
                                _sbStore.AppendFormat("<td><a href='{4}'>{0}</a></td><td>{1}</td><td>{2}</td><td>{3}</td>", id,
                                    opType, type == TransactionType.Inventory ? string.Empty : WriteValue(inv, curInv, false, idOrderLine), (-qty).DecimalToString(false), Util.GetWebUrl(id, true));

                                // Without _fix, or with both _fix and _fixInventory, the total
                                // adopts the stored value so one gap is not carried forward. With
                                // _fix alone, the computed total is written into the line instead.
                                if (inv != curInv)
                                {
                                    if (_fix)
                                    {
                                        if (_fixInventory)
                                            curInv = inv;
                                        else
                                        {
                                            // A separate connection is used because the reader
                                            // still holds c.
                                            using (var fixConnection = Sql.GetConnection())
                                            {
                                                var fixCmd = new System.Data.SqlClient.SqlCommand("update orderline set InvBefore = @pInvBefore where id = @pIdOrderLine", fixConnection);
                                                fixCmd.Parameters.Add("@pInvBefore", System.Data.SqlDbType.Decimal).Value = curInv;
                                                fixCmd.Parameters.Add("@pIdOrderLine", System.Data.SqlDbType.Int).Value = idOrderLine;
                                                fixCmd.ExecuteNonQuery();
                                            }
                                        }
                                    }
                                    else
                                        curInv = inv;
                                }

                                // With a total of 10 and a sale of 3, the after column shows 7 and
                                // the total becomes 7. Inventory lines leave the total unchanged.
                                if (type != TransactionType.Inventory)
                                {
                                    _sbStore.AppendFormat("<td>{0}</td></tr>", (curInv - qty).DecimalToString(false));
                                    curInv -= qty;
                                }
                                else
                                    _sbStore.AppendFormat("<td>{0}</td></tr>", string.Empty);

                                if (type == TransactionType.Adjust)
                                    _nbErrorForCurrentStore = 0;
                            }
                        }
                        // The last store has no following store change, so it is closed here. With
                        // no rows, an empty string is returned.
                        WriteSummary(p, lastIdFound, curInv);
                    }
                }
            }

            return _sbProduct.ToString();
        }

        private void WriteSummary(Product p, int idStore, decimal currentInventory)
        {
            var pi = p.GetInventoryForStore(idStore);

            decimal curInv = pi.Qty;
            string value = WriteValue(curInv, currentInventory, true, 0);
            _sbStore.Append("<tr><td colspan=5>Inventaire");
            if (_nbErrorForCurrentStore > 0)
                _sbStore.AppendFormat(" <a href=?fix={0}>fix</a>", p.Id);
            _sbStore.AppendFormat("</td><td>{0}</td></tr>", value);
            _sbStore.Append("</table></div>");

            // In fix mode a stored 5 against a computed 7 becomes 7, and the product is saved.
            if (_fix && (curInv != currentInventory))
            {
                p.GetInventoryForStore(idStore).Qty = currentInventory;
                p.Save();
            }

            if (_nbErrorForCurrentStore > 0 || _idProducts.Any())
            {
                // The heading, with the code when present, is written only before the first kept
                // store block.
                if (_sbProduct.Length == 0)
                {
                    _sbProduct.Append($"<h2>");
                    if (!string.IsNullOrWhiteSpace(p.Code))
                        _sbProduct.AppendFormat("[{0}] ", System.Web.HttpUtility.HtmlEncode(p.Code));
                    _sbProduct.AppendFormat("{0}</h2>", System.Web.HttpUtility.HtmlEncode(p.TitleFull));
                }
                _sbProduct.Append(_sbStore);
            }
        }

        /// <summary>
        /// Equal values give the plain number. Otherwise the stored value is marked as an error and
        /// followed by the computed one, so 5 and 7 give "5 (7)". A clickable icon carrying the
        /// line id and the expected value is added when an id is given.
        /// </summary>
        private string WriteValue(decimal value, decimal expectedValue, bool countAsError, int idOrderLine)
        {
            if (value == expectedValue)
                return value.DecimalToString(false);
            if (countAsError)
                _nbErrorForCurrentStore++;
            string result = $"<span class=err alt='qté DB'>{value.DecimalToString(false)}</span>"
                + $" <span alt='qté calculé'>({expectedValue.DecimalToString(false)})</span>";
            if (idOrderLine != 0)
                result += $"<i class='fa fa-check-circle' onclick='fix({idOrderLine}, {expectedValue})'></i>";
            return result;
        }
    }
}
