/*
 * Returns every row of the computers table as JSON in the aaData shape used by a data table grid.
 * Each row becomes an array: a checkbox showing Authorized whose click reloads the page with the
 * id and the opposite value, then the computer name, pos, last update and creation dates, and the
 * last IP.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Web;

namespace WebSite.Admin
{
    public class AjaxComputers : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/json";

            DataTableJsonResponseObject jsonResponse = new DataTableJsonResponseObject();
            jsonResponse.aaData = new List<object[]>();
            
            using (SqlConnection conn = WebSite.Sql.GetConnection())
            {

                SqlCommand query = new SqlCommand("select * from computers (nolock)", conn);
                using (SqlDataReader reader = query.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = Sql.DbNullToInt(reader["id"]);
                        bool auth = Sql.DbNullToBool(reader["Authorized"]);
                        // Example: id 7, authorized, gives "?id=7&Auth=False" with
                        // checked=checked; when not authorized, the null third argument formats as
                        // empty.
                        string checkbox = string.Format("<input type=checkbox {2} onclick='document.location=\"?id={0}&Auth={1}\"' />", id, !auth, auth ? "checked=checked" : null);
                        jsonResponse.aaData.Add(new object[] { checkbox,
                                                                reader["ComputerName"],
                                                                reader["pos"],
                                                                Sql.DbNullToDateTime( reader["DateLastUpdate"]).ToString(),
                                                                Sql.DbNullToDateTime(reader["DateCreated"]).ToString(),
                                                                reader["lastIp"] });
                    }
                }
            }

            // serialize object to json
            DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(DataTableJsonResponseObject));
            // The serializer writes straight to the response stream, after the connection is
            // closed.
            js.WriteObject(context.Response.OutputStream, jsonResponse);

        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
