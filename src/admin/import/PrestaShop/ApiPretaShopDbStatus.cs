/*
 * Reports whether the import database exists and, when it does, lists each of its stores with the
 * local store it is paired to. Pairing goes through Store.IdReference: an existing match is
 * reused, the first local store is claimed while no store is paired yet, and otherwise a new local
 * store is created and saved. Calling this endpoint can therefore change local data.
 */
using System.Collections.Generic;
using System.Linq;
using Oblelor.Api;
using System.Web;
using System.Data.SqlClient;
using Oblelor;
using MySql.Data.MySqlClient;
using System.Data;
using System.Data.Common;
using WebSite;

namespace WebSite.Admin.import.PrestaShop
{
    public class ApiPretaShopDbStatus : ApiBaseJson
    {
        public ApiPretaShopDbStatus()
            : base(true)
        {

        }

        public override string HandlerPath
        {
            get
            {
                return "api/prestashop/db-status";
            }
        }

        public  class PrestaShopStore
        {

            public PrestaShopStore(string name)
            {
                Name = name;
            }

            public string Name { get; set; }

            public int IdPrestaShop { get; set; }

            public int IdOblelor { get; set; }
        }

        public class PrestShopDbStatus
        {
            public bool IsDbPresent { get; set; }

            public List<PrestaShopStore> Stores { get; set; }
        }

        /// <summary>
        /// IdOblelor in each returned entry is the local store id for the shop's id_store.
        /// </summary>
        public override object _ProcessRequest(System.Web.HttpContext context)
        {
            var result = new PrestShopDbStatus();

            // Counts schemas with that name in INFORMATION_SCHEMA, passing the name as a
            // parameter; any count above zero means the database is present.
            result.IsDbPresent = Sql.DbNullToInt(MySqlHelper.ExecuteScalar(@"SELECT count(SCHEMA_NAME)
            FROM INFORMATION_SCHEMA.SCHEMATA
            WHERE SCHEMA_NAME = @schemaName", new MySqlParameter("@schemaName", MySqlHelper.DbName))) > 0;

            if (result.IsDbPresent)
            {

                // A MySqlException, for example when ps_store is missing, is swallowed.
                // IsDbPresent stays true, and Stores stays null or holds the stores read before
                // the failure.
                try
                {
                    using (var cmd = new MySqlCommand("select id_store, city from ps_store ", MySqlHelper.GetConnection()))
                    using (MySqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        // Local stores are read once. A store claimed below gets its IdReference
                        // set in this list, which is what makes the All check fail for later
                        // source stores.
                        var stores = Db.Stores.Find();

                        result.Stores = new List<PrestaShopStore>();
                        while (reader.Read())
                        {
                            var idStore = Sql.DbNullToInt(reader["id_store"]);


                            Store s = stores.FirstOrDefault(s2 => s2.IdReference == idStore);

                            // prend le premier magasin par défaut
                            if (s == null)
                            {
                                // Only while no local store has a reference yet, the first local
                                // store is claimed by the first source shop; later unmatched shops,
                                // and all of them when there is no local store, get new stores.
                                if (stores.Count > 0 && stores.All(s2 => s2.IdReference == 0))
                                {
                                    s = stores.First();
                                    s.IdReference = idStore;
                                    DatabaseStoreExt.Save(s);
                                }
                            }

                            // Example: city "Lyon" with id_store 3 gives "Lyon #3". A claimed
                            // store keeps its own name; this text only labels the returned entry
                            // and any newly created store.
                            string name = $"{ (string)reader["city"]} #{idStore}";
                            if (s == null)
                            {
                                s = new Store();
                                s.IdReference = idStore;
                                s.Name = name;
                                DatabaseStoreExt.Save(s);
                            }

                            result.Stores.Add(new PrestaShopStore(name)
                            {
                                IdPrestaShop = idStore,
                                IdOblelor = s.Id
                            });
                        }
                    }
                }
                catch(MySqlException)
                {
                    
                }

            }

            return result;
        }
    }
}
