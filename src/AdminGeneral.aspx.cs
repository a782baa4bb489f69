/*
 * Admin maintenance page where each button runs a one-off bulk job over products, customers,
 * categories, attributes, inventory, stickers or the communication server. Results go back through
 * UserMessage, and some jobs also write progress lines straight into the response, ahead of the
 * page markup. Page_Load checks the permission before any click handler runs, and Page_PreRender
 * rereads Settings after the handlers have run. Apart from Settings and
 * CommunicationServer.Current, the handlers share no state, so each one can run on its own. The
 * product jobs load every product through Product.FindAll(false) and save each changed product one
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using Oblelor;
using Pos.Shared;
using WebSite.Admin;
using Oblelor.Database;
using System.Text.RegularExpressions;
using System.Web.UI.HtmlControls;
using Oblelor.Models;
using Common.Tasks;

namespace WebSite
{
    public partial class AdminGeneral : AdminPage
    {
        /// <summary>
        /// In the ASP.NET page lifecycle, Load fires before postback events, so this permission
        /// check comes ahead of every click and CheckedChanged handler on the page.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Pos.Shared.Permission.PrivilegedButton4);
        }

        /// <summary>
        /// PreRender fires after the control events, so the checkbox shows the value the
        /// CheckedChanged handler may have just stored rather than the value that was posted.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            chkSimuateServerDown.Checked = Settings.SimulateServerDown;
        }

        protected void cmdPosUpdate_Click(object sender, EventArgs e)
        {
            // Only broadcasts a Software-type flag through the shared communication server;
            // nothing is changed in this process.
            CommunicationServer.Current.BroadcastFlag(ObjectType.Software);
        }

        protected void cmdInProcess_Click(object sender, EventArgs e)
        {
            // Each log entry stands for one changed product, so the count feeds the message and
            // the entries are written raw, joined with <br>, before the page renders.
            var log = Admin.DailyTask.RecalculateReservation();
            if (log.Count == 0)
                UserMessage.AddMessage(MsgCategory.Ok, "Aucun produit modifié", "Réservations");
            else
                UserMessage.AddMessage(MsgCategory.Highlight, string.Format("{0} produit modifiés", log.Count), "Produits Réservations");
            Response.Write(string.Join("<br>", log));
        }

        protected void cmdError_Click(object sender, EventArgs e)
        {
            // Throws on every click, so a postback can raise an unhandled exception on demand.
            throw new Exception("This is an error");
        }

        protected void cmdRequestError_Click(object sender, EventArgs e)
        {
            CommunicationServer.Current.BroadcastFlag(ObjectType.Error);
        }

        /// <summary>
        /// Drops category ids that no longer exist and redundant ancestor categories from each
        /// product, then makes sure a default category is set when any category remains.
        /// </summary>
        protected void cmdSetDefaultCategory_Click(object sender, EventArgs e)
        {
            // Ids of every existing category, used for constant-time lookups in the loops below.
            var ids = new HashSet<int>(Db.Categories.Find().Select(c => c.Id));
            int nbUpdated = 0;
            foreach (Product product in Product.FindAll(false))
            {
                bool save = false;
                // Iterates over a copy because removing from IdCategories while enumerating it
                // directly would throw.
                foreach (int idCat in product.IdCategories.ToArray())
                {
                    if (!ids.Contains(idCat))
                    {
                        product.IdCategories.Remove(idCat);
                        save = true;
                    }
                }
                // A brand id of 0 means no brand and is left alone; any other id that is not in
                // the table is reset to 0.
                if ((product.IdCategoryBrand != 0) && !ids.Contains(product.IdCategoryBrand))
                {
                    product.IdCategoryBrand = 0;
                    save = true;
                }

                // Scores each category by how many parents it has, so deeper categories score
                // higher.
                Dictionary<int, int> itemsScore = new Dictionary<int, int>();
                foreach (int idCategory in product.IdCategories)
                {
                    itemsScore[idCategory] = Db.Categories.Get(idCategory).IdCategoryParents.Count;
                }

                HashSet<int> categories = new HashSet<int>();
                // Walks deepest first, and the loop runs over itemsScore, so removing from
                // IdCategories is safe. When a category is kept, its parents join the set, so any
                // ancestor met later is dropped. Example: categories 5 (parents 1, 3) and 3
                // (parent 1) score 2 and 1; 5 is kept and the set becomes {5, 1, 3}, then 3 is
                // found there and removed. Ids 0 and 1 are always removed.
                foreach (int idCategory in itemsScore.OrderByDescending(kv => kv.Value).Select(kv => kv.Key))
                {
                    if (categories.Contains(idCategory) || (idCategory == 0) || (idCategory == 1))
                    {
                        if (product.IdCategoryDefault == idCategory)
                            product.IdCategoryDefault = 0;
                        product.IdCategories.Remove(idCategory);
                        save = true;
                    }
                    else
                    {
                        categories.Add(idCategory);
                        categories.UnionWith(Db.Categories.Get(idCategory).IdCategoryParents);
                    }
                }

                // Category 1 is treated as no default, matching how it is pruned from the list
                // above.
                if (product.IdCategoryDefault == 1)
                    product.IdCategoryDefault = 0;

                // The new default is the first remaining id in the product's own list order, not
                // the deepest one.
                if ((product.IdCategoryDefault == 0) && product.IdCategories.Any())
                {
                    product.IdCategoryDefault = product.IdCategories.First();
                    save = true;
                }

                // Only changed products are saved, and each is echoed to the response.
                if (save)
                {
                    product.Save();
                    Response.Write(string.Format("{0} <br>", product));
                    nbUpdated++;
                }
            }

            if (nbUpdated == 0)
                UserMessage.AddMessage(MsgCategory.Ok, "Tous les produits on une catégorie par défault", "Catégorie par défault");
            else
                UserMessage.AddMessage(MsgCategory.Highlight, string.Format("{0} catégorie par défault modifiés", nbUpdated), "Catégorie par défault");
        }

        /// <summary>
        /// Deletes customers who never ordered and who hold no points, no credit and no newsletter
        /// subscription.
        /// </summary>
        protected void cmdDeleteCustomer_Click(object sender, EventArgs e)
        {
            int nbCustomerDeleted = 0;
            using (SqlConnection conn = Sql.GetConnection())
            {
                // Picks customers with Newsletter = 0 or no email, created more than three months
                // ago, minus any id with a row in Order, minus ids on InternetOrder rows with
                // status 1 or 2. AND binds tighter than OR, so the not-null test applies only to
                // the status 2 branch.
                using (IDbCommand cmd = Sql.CreateCommand(conn, @"select data from customer where id in
(
select id from customer where
(Newsletter = 0 or Email is null)
and DateCreated < DATEADD(MONTH, -3, GETDATE())
except 
select (IdCustomer) from [Order] where IdCustomer is not null
except 
select IdCustomer from InternetOrder where status = 1 or status = 2 and IdCustomer is not null
)"))
                {
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Column 0 holds the serialized customer, and the remaining checks run
                            // on the deserialized object.
                            Customer c = Customer.Deserialize(reader[0] as byte[]);
                            // SQL only narrows the candidates. A customer is deleted only if
                            // points and credit are both zero and the newsletter flag is off.
                            if (c.Points == 0 && c.Credit == 0 && !c.Newsletter)
                            {
                                c.Delete();
                                nbCustomerDeleted++;
                            }
                        }
                    }
                }
                UserMessage.AddMessage(MsgCategory.Ok, string.Format("Effacé {0} clients vides", nbCustomerDeleted));
            }
        }

        /// <summary>
        /// Takes product codes out of product titles in both languages.
        /// </summary>
        protected void cmdRemoveProductCodeFromTitle_Click(object sender, EventArgs e)
        {
            int nbProductDeleted = 0;
            foreach (Product product in Product.FindAll(false))
            {
                if (!string.IsNullOrWhiteSpace(product.Code))
                {
                    // The code must contain a digit, be longer than one character and not look
                    // like a number with two decimals. Example: "AB123" qualifies, while "7",
                    // "ABC" and "12.50" are skipped.
                    if (product.Code.Any(char.IsDigit) &&
                        (product.Code.Length != 1) &&
                        !Regex.Match(product.Code, @"^[0-9]+(\.[0-9][0-9])$").Success)
                    {
                        bool save = false;
                        if (!string.IsNullOrWhiteSpace(product.TitleFr))
                        {
                            // The title and code go through UtilWeb.Replace and then CleanText,
                            // and the title is replaced only if the result differs.
                            string s = UtilWeb.CleanText(UtilWeb.Replace(product.TitleFr, product.Code));
                            if (product.TitleFr != s)
                            {
                                product.TitleFr = s;
                                save = true;
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(product.TitleEn))
                        {
                            string s = UtilWeb.CleanText(UtilWeb.Replace(product.TitleEn, product.Code));
                            if (product.TitleEn != s)
                            {
                                product.TitleEn = s;
                                save = true;
                            }
                        }

                        // The counter counts products saved; nothing is deleted here.
                        if (save)
                        {
                            nbProductDeleted++;
                            product.Save();
                        }
                    }
                }
            }
            if (nbProductDeleted == 0)
                UserMessage.AddMessage(MsgCategory.Ok, "Aucun titre de produit contient le code du produit", "Nettoyage des titres de produits");
            else
                UserMessage.AddMessage(MsgCategory.Highlight, string.Format("{0} produits modifiés", nbProductDeleted), "Nettoyage des titres de produits");
        }

        /// <summary>
        /// Same pass as the code cleanup, but using the brand category's title. Products with no
        /// brand category are skipped.
        /// </summary>
        protected void cmdRemoveManufacturerFromTitle_Click(object sender, EventArgs e)
        {
            int nbProductDeleted = 0;
            foreach (Product product in Product.FindAll(false))
            {
                Category manufacturer = product.CategoryBrand;
                if (manufacturer != null)
                {
                    string manufacturerTitle = manufacturer.Title;
                    bool save = false;
                    if (!string.IsNullOrWhiteSpace(product.TitleFr))
                    {
                        string s = UtilWeb.CleanText(UtilWeb.Replace(product.TitleFr, manufacturerTitle));
                        if (product.TitleFr != s)
                        {
                            product.TitleFr = s;
                            save = true;
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(product.TitleEn))
                    {
                        string s = UtilWeb.CleanText(UtilWeb.Replace(product.TitleEn, manufacturerTitle));
                        if (product.TitleEn != s)
                        {
                            product.TitleEn = s;
                            save = true;
                        }
                    }
                    if (save)
                    {
                        nbProductDeleted++;
                        product.Save();
                    }
                }
            }
            if (nbProductDeleted == 0)
                UserMessage.AddMessage(MsgCategory.Ok, "Aucun titre de produit contient le fabricant du produit", "Nettoyage des titres de produits");
            else
                UserMessage.AddMessage(MsgCategory.Highlight, string.Format("{0} produits modifiés", nbProductDeleted), "Nettoyage des titres de produits");
        }

        protected void cmdReloadSettings_Click(object sender, EventArgs e)
        {
            // Only clears the Settings cache; this handler reads nothing back.
            Settings.CacheRemove();
        }

        protected void chkSimuateServerDown_CheckedChanged(object sender, EventArgs e)
        {
            Settings.SimulateServerDown = chkSimuateServerDown.Checked;

            // Only the stop side is handled here. Unchecking the box stores false but does not
            // restart the communication server.
            if (Settings.SimulateServerDown)
            {
                CommunicationServer.Current.Stop();
            }
        }

        /// <summary>
        /// Reformats each customer's phone and cell with Util.PhoneNumberFormatting, saving
        /// whenever a value changes.
        /// </summary>
        protected void cmdNormalizePhone_Click(object sender, EventArgs e)
        {
            int nbCustomerModified = 0;
            foreach (Customer c in Db.Customers.Find())
            {
                // The two fields are checked separately. A customer whose phone and cell both
                // change is saved twice and counted twice, so the total counts field changes, not
                // customers.
                string s = Util.PhoneNumberFormatting(c.Phone);
                if (s != c.Phone)
                {
                    c.Phone = s;
                    c.Save();
                    nbCustomerModified++;
                }
                s = Util.PhoneNumberFormatting(c.Cell);
                if (s != c.Cell)
                {
                    c.Cell = s;
                    c.Save();
                    nbCustomerModified++;
                }
            }
            if (nbCustomerModified == 0)
                UserMessage.AddMessage(MsgCategory.Ok, "Aucune modifications", "Normaliser les numéros de téléphone");
            else
                UserMessage.AddMessage(MsgCategory.Highlight, string.Format("{0} clients modifiés", nbCustomerModified), "Normaliser les numéros de téléphone");
        }

        public void cmdRecalculateInTransfer_Click(object sender, EventArgs e)
        {
            RecalculateInTransfer();
        }

        protected void cmdSiteMap_Click(object sender, EventArgs e)
        {
            SitemapGenerator.UpdateSiteMaps();
        }

        protected void cmdWishListCleanup_Click(object sender, EventArgs e)
        {
            // CleanupList returns how many wish lists it removed.
            int nbDeleted = WishList.CleanupList();
            UserMessage.AddMessage(MsgCategory.Info, string.Format("{0} liste cadeaux effacé", nbDeleted));
        }

        /// <summary>
        /// Saves every product even when the capitalization is unchanged, and reports no count.
        /// </summary>
        protected void chkNormalizedProductTitleCapitalization_Click(object sender, EventArgs e)
        {
            foreach (Product p in Product.FindAll(false))
            {
                p.TitleFr = Util.LowerCaseName(p.TitleFr, true);
                p.TitleEn = Util.LowerCaseName(p.TitleEn, true);
                p.Save();
            }
        }

        /// <summary>
        /// For each active store, replays inventory transaction lines to rebuild each line's stored
        /// InvBefore and then each product's store quantity from a running total.
        /// </summary>
        protected void cmdRecalculateInventorySinceLastInventory_Click(object sender, EventArgs e)
        {
            int nbChanged = 0;
            foreach (Store store in Db.Stores.ActiveStores)
            {
                // Running quantity per product id. A missing key reads as 0 through TryGetValue,
                // so every product starts from zero.
                Dictionary<int, decimal> inventoryInfo = new Dictionary<int, decimal>();
                // Loads from a fixed start date, and the running totals depend on the order of
                // processing; the list is walked in reverse of the order FindSinceDate returns it.
                List<Transaction> transactions = Transaction.FindSinceDate(new DateTime(2000, 1, 1), TransactionType.Inventory, store.Id);
                transactions.Reverse();
                foreach (Transaction t in transactions)
                {
                    t.LoadLines();
                    foreach (TransactionLine line in t.Lines)
                    {
                        Product p = Product.Cache(line.IdProduct);
                        // Service products are neither corrected nor tracked, so their running
                        // quantity stays 0.
                        if (p != null && p.Type != ProductType.Service)
                        {
                            decimal earlyQty;
                            inventoryInfo.TryGetValue(line.IdProduct, out earlyQty);
                            // When the stored InvBefore disagrees with the running total, the
                            // orderline row is updated directly by SQL with the recomputed value.
                            if (line.InvBefore != earlyQty)
                            {
                                using (SqlConnection conn = Sql.GetConnection())
                                using (SqlCommand cmd = new SqlCommand("update [orderline] set InvBefore = @pInvBefore where id = @pId", conn))
                                {
                                    cmd.CommandTimeout = 30;
                                    cmd.Parameters.AddWithValue("@pInvBefore", earlyQty);
                                    cmd.Parameters.AddWithValue("@pId", line.Id);
                                    cmd.ExecuteNonQuery();
                                }
                                // nbChanged++ is a post-increment inside the format, so the first
                                // line printed is numbered 0. Flush pushes each line to the
                                // browser while the long job keeps running.
                                Response.Write(string.Format("{0} {1} change from {2} to {3}<br>", nbChanged++, p, Util.DecimalToString(line.InvBefore, false), Util.DecimalToString(earlyQty, false)));
                                Response.Flush();
                            }
                            // A ProductionFinish line resets the total to 0; any other line
                            // subtracts its Qty. Example: starting at 0, a line with Qty -10
                            // leaves 10, and the next line is expected to have InvBefore 10; if
                            // its Qty is 4, the total becomes 6.
                            if (t.Type == TransactionType.ProductionFinish)
                                inventoryInfo[line.IdProduct] = 0;
                            else
                                inventoryInfo[line.IdProduct] = earlyQty - line.Qty;
                        }
                    }
                }

                // Every product's inventory for this store is set to its final running total, so
                // products with no lines in the replay get 0.
                foreach (Product p in Product.FindAll(false))
                {
                    ProductInventory pi = p.GetInventoryForStore(store.Id);
                    decimal earlyQty;
                    inventoryInfo.TryGetValue(p.Id, out earlyQty);
                    if (pi.Qty != earlyQty)
                    {
                        pi.Qty = earlyQty;
                        p.Save();
                        Response.Write(string.Format("{0} Saving {1}<br>", nbChanged++, p));
                        Response.Flush();
                    }

                    // A product whose TypeInt is 0 is switched to Inventory type and saved again
                    // separately.
                    if (p.TypeInt == 0)
                    {
                        p.Type = ProductType.Inventory;
                        p.Save();
                        Response.Write(string.Format("{0} Saving InventoryProduct {1}<br>", nbChanged++, p));
                        Response.Flush();
                    }
                }
            }
            UserMessage.AddMessage(MsgCategory.Ok, string.Format("Completed with {0} save", nbChanged));
        }

        protected void cmdSetVisible_Click(object sender, EventArgs e)
        {
            // Non-numeric input becomes 0 and then goes through the same not-found check as any
            // unknown id.
            int id = Util.StrToInt(txtCategoryToSetVisibleOnline.Text, 0);
            Category cat = Db.Categories.Get(id);
            if (cat == null)
            {
                UserMessage.AddMessage(MsgCategory.Error, string.Format("Catégorie #{0} non trouvé", id));
                return;
            }

            int nbCategoryUpdated = SetCategoryVisible(cat);

            UserMessage.AddMessage(MsgCategory.Ok, string.Format("{0} mise à jour", nbCategoryUpdated));
        }

        /// <summary>
        /// Recursively activates the category and every descendant returned by GetChildren(true).
        /// The return value counts only categories that were inactive and got saved.
        /// </summary>
        private int SetCategoryVisible(Category cat)
        {
            int nbCategoryUpdated = 0;
            if (!cat.Active)
            {
                cat.Active = true;
                cat.Save();
                nbCategoryUpdated++;
            }
            foreach (Category child in cat.GetChildren(true))
                nbCategoryUpdated += SetCategoryVisible(child);
            return nbCategoryUpdated;
        }

        protected void cmdCategoryRemoveAttrib_Click(object sender, EventArgs e)
        {
            int id = Util.StrToInt(txtCategoryRemoveAttrib.Text, 0);
            Category cat = Db.Categories.Get(id);
            if (cat == null)
            {
                UserMessage.AddMessage(MsgCategory.Error, string.Format("Catégorie #{0} non trouvé", id));
                return;
            }

            int nbCategoryUpdated = RemoveAttrib(cat);

            UserMessage.AddMessage(MsgCategory.Ok, string.Format("{0} mise à jour", nbCategoryUpdated));
        }

        /// <summary>
        /// Recursively clears AttributeValues on the category and its descendants, saving and
        /// counting only those where it was not already null.
        /// </summary>
        private int RemoveAttrib(Category cat)
        {
            int nbCategoryUpdated = 0;
            if (cat.AttributeValues != null)
            {
                cat.AttributeValues = null;
                cat.Save();
                nbCategoryUpdated++;
            }
            foreach (Category child in cat.GetChildren(true))
                nbCategoryUpdated += RemoveAttrib(child);
            return nbCategoryUpdated;
        }

        protected void cmdDeleteExpiredPromotion_Click(object sender, EventArgs e)
        {
            int nbDeleted = Promotion.DeletedExpiredPromotion();
            if (nbDeleted > 0)
                UserMessage.AddMessage(MsgCategory.Ok, string.Format("{0} expired promotions deleted", nbDeleted));
            else
                UserMessage.AddMessage(MsgCategory.Info, "No expired promotions found");
        }

        /// <summary>
        /// Schedules an abandoned-cart email for each customer cart that has lines.
        /// </summary>
        protected void cmdAbandonCart_Click(object sender, EventArgs e)
        {
            int nbEmail = 0;
            using (SqlConnection conn = Sql.GetConnection())
            {
                // The enum value is formatted into the SQL as an integer while the date is a
                // parameter. The nolock hint reads without waiting on locks.
                SqlCommand cmd = new SqlCommand(string.Format("select id from internetorder (nolock) where Status = {0} and IdCustomer != 0 and DateModified > @pDate", (int)InternetOrderStatus.Cart), conn);
                // Keeps carts modified within the last N days. Example: N = 3 keeps carts touched
                // in the past three days; 0 or invalid input puts the cutoff at the current time.
                cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = DateTime.Now.AddDays(-Util.StrToInt(txtAbandonCartNbDays.Text, 0));

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int idOrder = Sql.DbNullToInt(reader[0]);
                        InternetOrder o = InternetOrder.Select(idOrder);
                        // Each order is loaded in full; carts without lines get no email.
                        if (o.Lines.Any())
                        {
                            // The work item is due immediately and carries the order id as a
                            // string.
                            Db.Scheduler.AddWorkItem(new ScheduleItem(DateTime.Now, "SendEmailCartAbandon", idOrder.ToString()));
                            nbEmail++;
                        }
                    }
                }
            }
            UserMessage.AddMessage(MsgCategory.Ok, string.Format("{0} paniers abandonnés vont recevoir un courriel", nbEmail), "Panier Abandonné");
        }

        protected void cmdPunchOut_Click(object sender, EventArgs e)
        {
            int nbPunchOut = Db.EmployeeOnline.PunchOutEveryone();
            UserMessage.AddMessage(MsgCategory.Ok, string.Format("Punch out {0} employee", nbPunchOut));
        }

        protected void cmdDeleteProductDoubleProductcode_Click(object sender, EventArgs e)
        {
            // Groups products with a nonblank code by exact code string.
            var doubleProducts = Product.FindAll(false).Where(p => !string.IsNullOrWhiteSpace(p.Code)).GroupBy(p => p.Code, p => p);
            int nbDelete = 0;
            foreach (var group in doubleProducts)
            {
                if (group.Count() > 1)
                {
                    // Keeps the product with the highest CostTotal and deletes the rest.
                    // OrderByDescending is stable, so the earliest in FindAll order wins a tie.
                    // Example: costs 10, 25, 25 keep the first 25 and delete the other two.
                    // ToArray materializes the list before any delete.
                    foreach (Product p in group.OrderByDescending(p => p.CostTotal).Skip(1).ToArray())
                    {
                        p.Delete();
                        nbDelete++;
                    }
                }
            }
            UserMessage.AddMessage(MsgCategory.Ok, string.Format("Delete {0} products", nbDelete));
        }

        protected void cmdDeleteOldMessage_Click(object sender, EventArgs e)
        {
            MessageEmployee.DeleteOld();
        }

        protected void cmdProductCleanupInvalidData_Click(object sender, EventArgs e)
        {
            Product.CleanupInvalidData();
        }

        /// <summary>
        /// Sets NotVisibleToNewProduct on every attribute, upserting only those that were not
        /// already set.
        /// </summary>
        protected void cmdSetAllAttribNotAssignedToNewProduct_Click(object sender, EventArgs e)
        {
            int nbModified = 0;
            foreach (Attribut a in Db.Attributs.Find())
            {
                if (!a.NotVisibleToNewProduct)
                {
                    a.NotVisibleToNewProduct = true;
                    Db.Attributs.Upsert(a);
                    nbModified++;
                }
            }
            UserMessage.AddMessage(MsgCategory.Info, string.Format("{0} champs personnalisé modifié", nbModified));
        }

        protected void cmdSetDatabaseReset_Click(object sender, EventArgs e)
        {
            // Broadcasts a delete of a Send-type object with id 0 through the communication
            // server.
            CommunicationServer.Current.BroadcastDelete(new StandardObject(ObjectType.Send, 0));
        }

        protected void cmdDeleteAttribLittleUsed(object sender, EventArgs e)
        {
            AttributRemoveUsued();
        }

        /// <summary>
        /// Public static, so it can run without a page instance. Only active products count as
        /// usage, and yes/no attributes are skipped.
        /// </summary>
        public static void AttributRemoveUsued()
        {
            Product[] prods = Product.FindAll(false).Where(p => p.Active).ToArray();
            foreach (Attribut attribut in GlobalDb.DefaultNotNull.Attributs.Find().Where(a => !a.IsYesOrNo))
            {
                // An attribute set on zero or one active product is deleted outright, so an
                // attribute used by exactly one product is removed too.
                if (prods.Count(p => p.IsAttributSet(attribut)) <= 1)
                {
                    GlobalDb.DefaultNotNull.Attributs.Delete(attribut.Id);
                    UserMessage.AddMessage(MsgCategory.Info, attribut.Name, "Effacer attrib", null, null);
                }
                else
                {
                    bool modified = false;
                    var removed = new List<string>();
                    // Iterates over a copy so values can be removed. Example: values A, B, C where
                    // products use only A and B leaves A and B, and reports "C".
                    foreach (AttributValue v in attribut.Values.ToArray())
                    {
                        if (!prods.Any(p => p.IsAttributSet(attribut.Id, v.Id)))
                        {
                            attribut.Values.Remove(v);
                            removed.Add(v.Title);
                            modified = true;
                        }
                    }
                    // The attribute is upserted only when a value was removed.
                    if (modified)
                    {
                        UserMessage.AddMessage(MsgCategory.Ok, string.Join(",", removed), "Nettoyage de " + attribut.Name, null, null);
                        GlobalDb.DefaultNotNull.Attributs.Upsert(attribut);
                    }
                }
            }
        }

        /// <summary>
        /// Swaps Address and Notes on brand categories whose Notes is not blank. Running it again
        /// swaps back any category whose new Notes is not blank.
        /// </summary>
        protected void cmdFlipAddressAndNote_Click(object sender, EventArgs e)
        {
            foreach (Category cat in Db.Categories.FindByType(CategoryType.ProductBrand))
            {
                if (!string.IsNullOrWhiteSpace(cat.Notes))
                {
                    string txt = cat.Address;
                    cat.Address = cat.Notes;
                    cat.Notes = txt;
                    cat.Save();
                }
            }
        }

        protected void cmdTakeInventoryFromLinkedProduct_Click(object sender, EventArgs e)
        {
            List<Store> stores = Db.Stores.ActiveStores;
            foreach (Product p in Product.FindAll(true))
            {
                foreach (Store store in stores)
                {
                    // Checks every product against every active store, and lists each product for
                    // which CheckForReInventoring returns true.
                    if (p.CheckForReInventoring(store.Id, null))
                        UserMessage.AddMessage(MsgCategory.Ok, p.ToString(), null, null, null);
                }
            }
        }

        protected void cmdRecalculateCreditNote_Click(object sender, EventArgs e)
        {
            Credit.RecalculateAll();
        }

        protected void cmdCheckSSL_Click(object sender, EventArgs e)
        {
            // The expiration is shown before and after the update check so the two values can be
            // compared.
            UserMessage.AddMessage(MsgCategory.Info, CommunicationServer.Current.SslExpiration, "Expiration du certificat avant", null);
            CommunicationServer.Current.CheckForCertificateUpdate(null);
            UserMessage.AddMessage(MsgCategory.Info, CommunicationServer.Current.SslExpiration, "Expiration du certificat après", null);
        }

        /// <summary>
        /// Removes attribute ids that no longer exist, and value ids an attribute no longer
        /// defines, from each product's attribute map.
        /// </summary>
        protected void cmdProductCustomAttributCleanup_Click(object sender, EventArgs e)
        {
            int nbProductUpdated = 0;
            foreach (Product p in Product.FindAll(false).Where(p => p.AttributeValues != null))
            {
                bool updated = false;
                // Iterates over a clone because AttributRemove changes p.AttributeValues during
                // the loop.
                foreach (KeyValuePair<int, HashSet<ushort>> kv in Util.Clone(p.AttributeValues))
                {
                    int idAttrib = kv.Key;
                    Attribut attrib = GlobalDb.DefaultNotNull.Attributs.Get(idAttrib);
                    if (attrib == null)
                    {
                        // An attribute that is gone is removed from the product with all its
                        // values.
                        p.AttributRemove(idAttrib);
                        updated = true;
                    }
                    else
                    {
                        foreach (ushort value in kv.Value)
                        {
                            // Each value id is checked against the attribute, and unknown ids are
                            // removed one by one.
                            AttributValue val = attrib.GetValue(value);
                            if (val == null)
                            {
                                p.AttributRemove(idAttrib, value);
                                updated = true;
                            }
                        }
                    }
                }
                if (updated)
                {
                    p.Save();
                    nbProductUpdated++;
                }
            }
            UserMessage.AddMessage(MsgCategory.Info, string.Format("{0} produit(s) modifié(s)", nbProductUpdated));
        }

        /// <summary>
        /// Turns off rebate display on every final-price element of every sticker, upserting only
        /// stickers that changed.
        /// </summary>
        protected void cmdStickerPriceWithNoRebate_Click(object sender, EventArgs e)
        {
            foreach (Oblelor.Models.Sticker sticker in Db.Stickers.Find())
            {
                if (sticker.Elements != null)
                {
                    bool updated = false;
                    foreach (Oblelor.Models.Sticker.Element element in sticker.Elements)
                    {
                        if ((element.Type == Oblelor.Models.Sticker.Element.ElementType.PriceFinal) && element.DisplayRebate)
                        {
                            element.DisplayRebate = false;
                            updated = true;
                        }
                    }
                    if (updated)
                    {
                        Db.Stickers.Upsert(sticker);
                        UserMessage.AddMessage(MsgCategory.Info, "Modification de l'étiquette:" + sticker.Name, null, null, null);
                    }
                }
            }
        }
    }
}
