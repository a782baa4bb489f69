/*
 * Serves a JSON list of the newest rows, at most 1000, from the deleted table for one object type
 * taken from the "type" query value. Each row gives its id, its date and its stored snapshot text,
 * reshaped for reading. The enum name is parsed before the query runs, so a missing or unknown
 * type throws before any row is read.
 */
using System.Web;
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using Pos.Shared;
using WebSite;
using Pos;
using Newtonsoft.Json;


namespace WebSite.Admin
{
    public class ApiListDeletedObject : Oblelor.Api.ApiBaseJson
    {
        public const string Url = "admin/api/deleted-object-list";

        public override string HandlerPath => Url;

        /// <summary>
        /// One listed row. Data holds the snapshot after the cleanup below, not the raw stored
        /// text.
        /// </summary>
        public class ObjDeleted
        {
            public Pos.Shared.ObjectType Type;
            public int Id;
            public DateTime Date;
            public string Data;
        }

        public ApiListDeletedObject() : base(true)
        {
        }

        public override object _ProcessRequest(HttpContext context)
        {
            List<ObjDeleted> rv = new List<ObjDeleted>();
            using (SqlConnection con = Sql.GetConnection(null))
            {
                SqlCommand cmd = new SqlCommand("select top 1000 idDeleted, data, date from deleted where [type] = @pType order by id desc", con);
                cmd.Parameters.Add("@pType", System.Data.SqlDbType.Int).Value = (int)(ObjectType)Enum.Parse(typeof(ObjectType), context.Request.QueryString["type"]);
                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    ObjDeleted obj = new ObjDeleted();
                    obj.Id = Sql.DbNullToInt(reader["idDeleted"]);
                    obj.Date = Sql.DbNullToDateTime(reader["date"]);
                    obj.Data = Sql.DbNullToString(reader["data"]);
                    // Data starting with "{" is reparsed and written back indented, without null
                    // or default-valued properties. The trim then strips the outer braces and
                    // whitespace. For example, {"Id":5,"Title":"Ab","X":null} becomes "Id": 5,
                    // followed by "Title": "Ab" on the next line, and once the quotes are removed
                    // it reads Id: 5, then Title: Ab.
                    if (obj.Data.StartsWith("{"))
                    {
                        obj.Data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject(obj.Data), new JsonSerializerSettings { Formatting = Formatting.Indented, NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore });
                        obj.Data = obj.Data.Trim(" \t\r\n{}".ToCharArray());
                    }
                    // Quotes are stripped from every row, including rows whose data was not JSON.
                    obj.Data = obj.Data.Replace("\"", "");
                    rv.Add(obj);
                }

                return rv;
            }

        }
    }
}
