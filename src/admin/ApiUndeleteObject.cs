/*
 * Restores one deleted object from its JSON snapshot in the deleted table, chosen by the "id" and
 * "type" query values. The snapshot is deserialized into the class for that type and written back
 * through that type's own store or save method. For several types, a bare row with the same id is
 * inserted first with IDENTITY_INSERT on, so the restored object keeps its old id. Every outcome,
 * including exceptions, comes back as a simple success or failure response, and on success the
 * text names the restored object.
 */
using System.Web;
using System.Data.SqlClient;
using System;
using Pos.Shared;


namespace WebSite.Admin
{
    public class ApiUndeleteObject : Oblelor.Api.ApiBaseJson
    {
        public const string Url = "admin/api/deleted-object-undelete";

        public override string HandlerPath => Url;

        /// <summary>
        /// Used only by the Attrib case. The other types go through Db, GlobalDb or their own save
        /// methods.
        /// </summary>
        private readonly Oblelor.IDatabase _db = Oblelor.GlobalDb.DefaultNotNull;

        public ApiUndeleteObject() : base(true)
        {
        }

        public override object _ProcessRequest(HttpContext context)
        {
            try
            {
                long id = Util.StrToInt(context.Request.QueryString["id"], 0);
                // A 0 here ends the call before any database access, so no snapshot with id 0 can
                // be restored.
                if (id == 0)
                {
                    return Oblelor.ApiResponseSimple.Failure("id not specified", null);
                }
                // Enum.Parse throws on a missing or unknown type name. The catch at the end turns
                // that into a failure response.
                ObjectType type = (ObjectType)Enum.Parse(typeof(ObjectType), context.Request.QueryString["type"]);
                using (SqlConnection con = Sql.GetConnection(null))
                {
                    // Both type and idDeleted must match, so the same id stored under another type
                    // is never picked up.
                    SqlCommand cmd = new SqlCommand("select data from deleted where [type] = @pType and idDeleted = @pId", con);
                    cmd.Parameters.Add("@pType", System.Data.SqlDbType.Int).Value = (int)type;
                    cmd.Parameters.Add("@pId", System.Data.SqlDbType.BigInt).Value = id;
                    SqlDataReader reader = cmd.ExecuteReader();

                    if (reader.Read())
                    {
                        // The direct cast expects the data column to hold a string. A DBNull value
                        // throws InvalidCastException, which the outer catch reports.
                        string jsonString = (string)(reader[0]);
                        
                        switch (type)
                        {
                            // The deleted flag is cleared before Restore so the category does not
                            // come back still marked deleted.
                            case ObjectType.Category:
                                Category category = Newtonsoft.Json.JsonConvert.DeserializeObject<Category>(jsonString);
                                if (category == null)
                                {
                                    // A snapshot that deserializes to null, such as the JSON
                                    // literal null, leaves the switch and reaches the generic
                                    // failure below.
                                    break;
                                }

                                category.IsDeleted = false;
                                Db.Categories.Restore(category);
                                return Oblelor.ApiResponseSimple.Ok(category.Title);

                            case ObjectType.Product:
                                Product prod = Newtonsoft.Json.JsonConvert.DeserializeObject<Product>(jsonString);
                                if (prod == null)
                                {
                                    break;
                                }

                                // The row is inserted with the id from the query, not the
                                // product's own field. Save runs only after the row exists, so the
                                // original id is already present in products.
                                Sql.ExectScalar($"SET  IDENTITY_INSERT [products] ON; insert into products (id) values ({id})");
                                prod.Save();
                                return Oblelor.ApiResponseSimple.Ok(prod.Title);

                            case ObjectType.Customer:
                                Pos.Shared.Customer customer = Newtonsoft.Json.JsonConvert.DeserializeObject<Pos.Shared.Customer>(jsonString);
                                if (customer == null)
                                {
                                    break;
                                }

                                customer.IsDeleted = false;
                                Db.Customers.Restore(customer);
                                return Oblelor.ApiResponseSimple.Ok(customer.Name);

                            case ObjectType.GenericPage:
                                WebSite.GenericPage genPage = Newtonsoft.Json.JsonConvert.DeserializeObject<WebSite.GenericPage>(jsonString);
                                if (genPage == null)
                                {
                                    break;
                                }

                                // Same pre-insert pattern as products, plus clearing the Delete
                                // flag before saving.
                                Sql.ExectScalar($"SET  IDENTITY_INSERT [GenericPages] ON; insert into GenericPages (id) values ({id})");
                                genPage.Delete = false;
                                genPage.Save();
                                return Oblelor.ApiResponseSimple.Ok(genPage.Title.Text);

                            case ObjectType.Transaction:
                                Pos.Shared.Transaction transaction = Newtonsoft.Json.JsonConvert.DeserializeObject<Pos.Shared.Transaction>(jsonString);
                                if (transaction == null)
                                {
                                    break;
                                }

                                // Transactions are written with SaveInsert and get no pre-inserted
                                // row.
                                transaction.SaveInsert();
                                return Oblelor.ApiResponseSimple.Ok($"Transaction #{transaction.Id}");

                            case ObjectType.Employee:
                                Oblelor.Employee employee = Newtonsoft.Json.JsonConvert.DeserializeObject<Oblelor.Employee>(jsonString);
                                if (employee == null)
                                {
                                    break;
                                }

                                // Pre-inserts the employee id, then upserts. The success text is
                                // the employee's ToString result.
                                Sql.ExectScalar($"SET  IDENTITY_INSERT [Employees] ON; insert into Employees (id) values ({id})");
                                Oblelor.GlobalDb.DefaultNotNull.Employees.Upsert(employee);
                                return Oblelor.ApiResponseSimple.Ok($"{employee}");

                            case ObjectType.Attrib:
                                Oblelor.Attribut attrib = Newtonsoft.Json.JsonConvert.DeserializeObject<Oblelor.Attribut>(jsonString);
                                if (attrib == null)
                                {
                                    break;
                                }

                                attrib.IsDeleted = false;
                                // Goes through the instance database field rather than the static
                                // Db used for categories and customers.
                                _db.Attributs.Restore(attrib);
                                return Oblelor.ApiResponseSimple.Ok($"Champs personnalisé #{attrib.Id}");


                            case ObjectType.Promotion:
                                Pos.Shared.Promotion promo = Newtonsoft.Json.JsonConvert.DeserializeObject<Pos.Shared.Promotion>(jsonString);
                                if (promo == null)
                                {
                                    break;
                                }

                                // Same pre-insert-then-Save pattern as products and generic pages.
                                Sql.ExectScalar($"SET IDENTITY_INSERT [Promotions] ON; insert into Promotions (id) values ({id})");
                                promo.Save();
                                return Oblelor.ApiResponseSimple.Ok(promo.Description);

                            default:
                                // Any other type is refused without touching the database.
                                return Oblelor.ApiResponseSimple.Failure($"Impossible de restauré le type {type}. Non supporté", null);
                        }
                    }

                    // Reached when no row matched, or when the matching case hit a null snapshot
                    // and broke out of the switch.
                    return Oblelor.ApiResponseSimple.Failure($"Error in restoring {type} #{id}", null);

                }
            }
            catch (Exception ex)
            {
                // Parse errors, cast errors and failed inserts all end here and come back as a
                // failure carrying the exception message.
                return Oblelor.ApiResponseSimple.Failure(ex.Message, null);
            }
        }
    }
}
