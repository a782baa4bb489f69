/*
 * Store editing page. The store to show is resolved in OnPreRender from the query string and
 * serialized to client script, along with the full store list and the admin email settings. A new
 * query parameter yields an unsaved blank store instead of a lookup.
 */
using System;
using Pos.Shared;
using System.Linq;
using Pos.Resources;
using Oblelor;
using WebSite;

namespace WebSite.Admin.config
{
    public class Magasin : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.Stores);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            Store store;
            if (Request.QueryString["new"] != null)
            {
                store = new Store();
                store.Name = "Nouveau magasin";
            }
            else {
                string codeStore = Request.QueryString["id"];
                int idStore = Pos.Shared.Util.StrToInt(codeStore);
                // An id of 0 falls back to the default store. When no default is set either, the
                // first active store becomes the default and is persisted in the settings.
                if ( idStore == 0 )
                {
                    idStore = Settings.IdStoreDefault;
                    if ( idStore == 0 )
                    {
                        idStore = Db.Stores.ActiveStores.First().Id;
                        Settings.Update("DefaultStore", idStore.ToString());
                    }
                }

                // Get the store
                store = Db.Stores.Get(idStore);
                if (store == null)
                {
                    WebSite.UserMessage.AddMessage(MsgCategory.Error, "Impossible de trouver le magasin #" + idStore);
                    // Returning here registers none of the script variables, so the page renders
                    // with only the error message.
                    return;
                }
            }

            store.IsDefault = store.Id == Settings.IdStoreDefault;
            UtilWeb.RegisterJavascriptVariable(this, "_store", store);

            // Enabled stores come first because false sorts before true on !Enable, then stores
            // are ordered by name. For example, disabled A, enabled C and enabled B become B, C,
            // A.
            UtilWeb.RegisterJavascriptVariable(this, "_stores",
                Db.Stores.Find()
                .OrderBy(s => !s.Enable)
                .ThenBy(s => s.Name)
            );

            var setting = Pos.Shared.Settings.Current;
            UtilWeb.RegisterJavascriptVariable(this, "_EmailAdmin", setting.EmailAdmin);
            UtilWeb.RegisterJavascriptVariable(this, "_EmailSupplierOrder", setting.EmailSupplierOrder);
            UtilWeb.RegisterJavascriptVariable(this, "_EmailCustomers", setting.Email);
        }
    }
}
