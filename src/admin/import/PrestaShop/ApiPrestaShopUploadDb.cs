/*
 * Creates the MySQL database named by MySqlHelper.DbName on the local server with the helper's
 * credentials, switches to it, runs the request body as a SQL script and returns a confirmation
 * message. CREATE DATABASE has no IF NOT EXISTS, so when the database already exists the command
 * throws and the script is not run.
 */
using System.Web;
using Oblelor.Api;
using System.IO;
using MySql.Data.MySqlClient;
using System.Data.Common;
using WebSite;

namespace WebSite.Admin.import.PrestaShop
{
    public class ApiPrestaShopUploadDb : ApiBaseJson
    {
        public ApiPrestaShopUploadDb()
           : base(true)
        {

        }

        public override string HandlerPath
        {
            get
            {
                return "api/prestashop/upload";
            }
        }

        public override object _ProcessRequest(HttpContext context)
        {
            string connectionString = "Server=localhost;Uid=" + MySqlHelper.Username + ";Pwd=" +  MySqlHelper.Password + ";";

            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                conn.Open();

                using (MySqlCommand cmd = new MySqlCommand("CREATE DATABASE " + MySqlHelper.DbName, conn))
                    cmd.ExecuteNonQuery();


                conn.ChangeDatabase(MySqlHelper.DbName);

                string script;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    script = reader.ReadToEnd();
                }

                // MySqlScript splits the text into statements and runs them on the open
                // connection.
                MySqlScript mysqlScript = new MySqlScript(conn, script);

                mysqlScript.Execute();

                return new UserMessage(MsgCategory.Message, "DB importé");

            }



        }
    }
}
