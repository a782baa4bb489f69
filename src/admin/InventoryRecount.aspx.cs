/*
 * Admin page that puts one store into inventory mode for a recount. The start button zeroes the
 * front and back store quantities of that store's products, except those left out by the recycle
 * category checkboxes. Progress is reported through WebSocketServerAdmin broadcasts. The store is
 * then flagged in Settings, and a start message is broadcast so clients switch without waiting.
 * The static Status field is shared by all requests: it marks a run in progress, disables the
 * start button for other viewers, and is cleared in finally only if it still holds this run's
 * status.
 */
using Oblelor.Api;
using Oblelor.Sync.WooCommerce;
using Pos.Admin;
using Pos.Shared;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebSocketSharp;

namespace WebSite.Admin
{
    public partial class InventoryRecount : AdminPage
    {
        /// <summary>
        /// WebSocket message telling clients which store just entered inventory mode; Type is the
        /// fixed discriminator sent with it.
        /// </summary>
        public class StartInventoryModeMsg : IWebSocketMessageType
        {
            public string Type
            {
                get { return "StartInvMode"; }
            }

            public int IdStore;
        }

        /// <summary>
        /// Static, so shared across every request and user of the application; it is non-null while
        /// a switch to inventory mode is running.
        /// </summary>
        public static InventoryModeStatus Status;

        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.InventoryRecount);

            // Both checkboxes only apply when a recycle category is configured; a RecycleCategory
            // of 0 means none, and they are hidden.
            chkExcludeRecycleProducts.Visible = chkRecycleProductsOnly.Visible = Pos.Shared.Settings.Current.RecycleCategory != 0;

            UtilWeb.RegisterJavascriptVariable(this, "_websocketurl", Pos.Shared.Settings.Current.WebSocketUrl + "/ws");
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Bound in PreRender, after click handlers have run, so the store list already
            // reflects a store just put into inventory mode.
            Bind();
        }

        private void Bind()
        {
            // Cleared first because Bind runs on every request, postbacks included; otherwise the
            // items would pile up.
            lstInventoryModeStoreStart.Items.Clear();

            foreach (var store in Db.Stores.ActiveStores)
            {
                // Stores already in inventory mode are left out of the start list and instead
                // raise a message linking to their monitoring page.
                if (!Pos.Shared.Settings.Current.IsInventoryMode(store.Id))
                {
                    lstInventoryModeStoreStart.Items.Add(new ListItem(store.Name, store.Id.ToString()));
                }
                else
                {
                    UserMessage.AddMessage(MsgCategory.InventoryMode, $"{Db.Stores.StoreNameOrCompanyName(store.Id)} est en présentement en mode inventaire", "Mode inventaire actif",
                        $"InventoryRecountMonitoring.aspx?idStore={store.Id}",
                      "Plus d'information / Terminer");
                }
            }

            // The button and list are hidden when every active store is already in inventory mode.
            cmdInventaireStart.Visible = lstInventoryModeStoreStart.Visible = lstInventoryModeStoreStart.Items.Count > 0;

            if (!DatabaseInterface.IsMultipleStore)
            {
                lstInventoryModeStoreStart.Visible = false;
            }

            if (Status != null)
                cmdInventaireStart.Enabled = false;
        }

        /// <summary>
        /// Returns the recycle category id to skip when the exclude box is checked, otherwise 0,
        /// which the click handler reads as no filter.
        /// </summary>
        public int IdCategoryExclude
        {
            get
            {
                if (!chkExcludeRecycleProducts.Checked)
                    return 0;

                return Pos.Shared.Settings.Current.RecycleCategory;
            }
        }

        /// <summary>
        /// Same rule for the only box: the recycle category id when checked, 0 meaning no
        /// restriction.
        /// </summary>
        public int IdCategoryOnly
        {
            get
            {
                if (!chkRecycleProductsOnly.Checked)
                    return 0;

                return Pos.Shared.Settings.Current.RecycleCategory;
            }
        }

        protected void cmdModeInventaire_Click(object sender, EventArgs e)
        {
            InventoryModeStatus status = null;
            try
            {
                int idStore = Util.ToInt(lstInventoryModeStoreStart.SelectedValue);
                // A store id of 0 is rejected before Status is set, so the finally block compares
                // against null and changes nothing.
                if (idStore == 0)
                {
                    UserMessage.AddMessage(MsgCategory.Error, "IdStore == 0");
                    return;
                }

                // Published in the static field before any work, so other requests see a run in
                // progress through Bind.
                Status = status = new InventoryModeStatus();
                status.Store = Pos.Shared.DatabaseInterface.GetStoreName(idStore);
                status.Percentage = 0;
                status.Display = "Préparation pour le mode inventaire...";
                WebSocketServerAdmin.Broadcast(status);

                // Products without inventory data are filtered out, so products.Length is the
                // denominator of the progress fraction.
                var products = Product.FindAll(false).Where(p => p.Inventories != null).ToArray();
                int prodSent = 0;

                int idCategoryExclude = IdCategoryExclude;
                int idCategoryOnly = IdCategoryOnly;

                foreach (var p in products)
                {
                    if (p.Inventories != null)
                    {
                        if (p.Inventories.TryGetValue(idStore, out var inventory))
                        {
                            // Example: with exclude set, a product in the recycle category keeps
                            // its quantities; with only set, a product outside it does. A skipped
                            // product with a nonzero Qty gets QtyFrontStore set to Qty. Skipped
                            // products never advance prodSent, so they are not in the final count.
                            if((idCategoryExclude != 0 && p.IdCategoriesComplete.Contains(idCategoryExclude)) ||
                                (idCategoryOnly != 0 && !p.IdCategoriesComplete.Contains(idCategoryOnly)))
                            {
                                // On ne change pas le stock si le produit est un produit de catégorie recyclage à exclure
                                // Et si le produit de catégorie recyclage, mais que le paramètre n'est pas le bon

                                if (inventory.Qty != 0)
                                {
                                    // Mais si l'inventaire continuait sur ce mode alors on bypass le back
                                    inventory.QtyFrontStore = inventory.Qty;
                                    p.Save();
                                }

                                continue;
                            }

                            // Saved only when a quantity actually changes, avoiding a write for
                            // products already at zero.
                            if (inventory.QtyFrontStore != 0 || inventory.QtyBackStore != 0)
                            {
                                inventory.QtyFrontStore = inventory.QtyBackStore = 0;
                                p.Save();
                            }
                        }

                        // Broadcast at every fifth counted product: with 200 products, messages go
                        // at counts 0, 5, 10 and so on, and Percentage is a fraction, for example
                        // 10 / 200 = 0.05, not a value out of 100.
                        if (prodSent % 5 == 0)
                        {
                            status.Percentage = prodSent / (double)products.Length;
                            status.Display = p.TitleFull;
                            WebSocketServerAdmin.Broadcast(status);
                        }

                        prodSent++;
                    }
                }

                // Reached only after every product is processed; an exception before this point
                // goes straight to the catch block.
                Pos.Shared.Settings.Current.SetInventoryMode(idStore, true);

                // Push également une info pour que les clients puissent démarrer automatiquement le mode inventaire sans
                // attendre que le produit soit recyclé
                var startMsg = new StartInventoryModeMsg();
                startMsg.IdStore = idStore;
                WebSocketServerAdmin.Broadcast(startMsg);

                UserMessage.AddMessage(MsgCategory.Success, $"{prodSent} produits mis en mode inventaire");
                // Drops every cached product once the quantities have been saved.
                Product.CacheRemoveAll();
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("Error while moving to inventory mode", ex);
                UserMessage.AddMessage(MsgCategory.Error, ex.Message, "Erreur lors du passage en mode inventaire");
            }
            finally
            {
                // Clears Status only if it still holds this run's object, so a newer run started
                // in the meantime keeps its status.
                System.Threading.Interlocked.CompareExchange(ref Status, null, status);
            }
        }
    }

    /// <summary>
    /// Progress message serialized with DataContract; Percentage runs from 0 to below 1, and
    /// Display holds the current step text or product title.
    /// </summary>
    [DataContract]
    public class InventoryModeStatus : IWebSocketMessageType
    {
        [DataMember]
        public string Store { get; set; }

        [DataMember]
        public double Percentage { get; set; }

        [DataMember]
        public string Display { get; set; }

        public string Type
        {
            get { return "InventoryModeStatus"; }
        }
    }
}
