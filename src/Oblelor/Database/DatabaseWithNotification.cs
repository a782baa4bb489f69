using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Pos.Shared;
using WebSite;

namespace Oblelor.Database
{
    /// <summary>
    /// The objects of one table, stored as their id and their data (JSON), with the columns that
    /// queries name beside them. Each change is told to the point-of-sale clients connected to the
    /// communication server.
    /// </summary>
    public class DatabaseWithNotification<T> where T : StandardObject
    {
        protected readonly string Table;
        protected readonly CommunicationServer Server;

        public DatabaseWithNotification(string table, CommunicationServer server)
        {
            Table = table;
            Server = server;
        }

        public static byte[] Serialize(T obj) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));

        public static T Deserialize(byte[] data) => data == null ? null : JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));

        public virtual List<T> Find() => Select("", new SqlParameter[0]);

        public virtual T Get(int id) => Select(" where id = @id", new[] { new SqlParameter("@id", id) }).FirstOrDefault();

        /// <summary>The object of the given id, read once per request.</summary>
        public T Cache(int id)
        {
            var items = System.Web.HttpContext.Current?.Items;
            var key = Table + "#" + id;
            if (items?[key] is T cached)
            {
                return cached;
            }
            var obj = Get(id);
            if (items != null && obj != null)
            {
                items[key] = obj;
            }
            return obj;
        }

        protected List<T> Select(string where, SqlParameter[] parameters)
        {
            var list = new List<T>();
            using (var conn = Sql.GetConnection())
            using (var reader = Sql.CreateCommand(conn, $"select id, data from {Table}{where} order by id", parameters).ExecuteReader())
            {
                while (reader.Read())
                {
                    var obj = Deserialize(reader[1] as byte[]);
                    if (obj != null)
                    {
                        obj.Id = reader.GetInt32(0);
                        list.Add(obj);
                    }
                }
            }
            return list;
        }

        /// <summary>Values of the table's other columns, by column name.</summary>
        protected virtual Dictionary<string, object> Columns(T obj) => new Dictionary<string, object>();

        public virtual void Upsert(T obj)
        {
            var columns = Columns(obj);
            columns["data"] = Serialize(obj);
            var parameters = columns.Select((c, i) => new SqlParameter("@p" + i, c.Value ?? DBNull.Value)).ToArray();
            var names = columns.Keys.Select(k => "[" + k + "]").ToList();
            if (obj.Id == 0)
            {
                var sql = $"insert into {Table} ({string.Join(", ", names)}) values ({string.Join(", ", parameters.Select(p => p.ParameterName))}); select SCOPE_IDENTITY()";
                obj.Id = Convert.ToInt32(Sql.ExectScalar(sql, parameters));
                // The data holds the id too, for the code that reads only the data (Customer.Deserialize).
                Sql.ExectSql($"update {Table} set data = @data where id = @id", new[] { new SqlParameter("@data", Serialize(obj)), new SqlParameter("@id", obj.Id) });
            }
            else
            {
                var set = string.Join(", ", names.Select((n, i) => n + " = @p" + i));
                Sql.ExectSql($"update {Table} set {set} where id = @id", parameters.Concat(new[] { new SqlParameter("@id", obj.Id) }).ToArray());
            }
            Server?.NotifyChange(typeof(T).Name, obj.Id);
        }

        /// <summary>The kind of the objects in the deleted table; none for the objects it does not keep.</summary>
        private static readonly ObjectType? DeletedType =
            typeof(T) == typeof(Attribut) ? ObjectType.Attrib : Enum.TryParse<ObjectType>(typeof(T).Name, out var type) ? type : (ObjectType?)null;

        /// <summary>Deletes the object; the deleted table keeps a copy of it (id, type, its data in JSON) for Restore.</summary>
        public virtual void Delete(int id)
        {
            var obj = Get(id);
            if (obj != null && DeletedType != null)
            {
                Sql.ExectSql("insert into deleted (idDeleted, [type], data) values (@id, @type, @data)", new[]
                {
                    new SqlParameter("@id", id), new SqlParameter("@type", (int)DeletedType), new SqlParameter("@data", JsonConvert.SerializeObject(obj)),
                });
            }
            Sql.ExectSql($"delete from {Table} where id = @id", new[] { new SqlParameter("@id", id) });
            Server?.NotifyChange(typeof(T).Name, id);
        }

        /// <summary>Puts back a deleted object under its own id.</summary>
        public virtual void Restore(T obj)
        {
            Sql.ExectScalar($"SET IDENTITY_INSERT {Table} ON; insert into {Table} (id) values (@id)", new SqlParameter("@id", obj.Id));
            Upsert(obj);
        }
    }
}
