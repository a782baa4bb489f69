/*
 * Handles the API path that drops the MySQL import database named by MySqlHelper.DbName and
 * answers with a user message.
 */
using Oblelor;
using Oblelor.Api;
using System.Web;
using WebSite;

namespace WebSite.Admin.import.PrestaShop
{
    /// <summary>
    /// Delete the import database
    /// </summary>
    public class ApiPrestaShopDelete : ApiBaseJson
    {
        public ApiPrestaShopDelete() : base(true)
        {
        }

        public override string HandlerPath => "api/prestashop/import/delete";

        public override object _ProcessRequest(HttpContext context)
        {
            // Backticks in the name are doubled so the name stays one quoted identifier.
            int resultAffected = MySqlHelper.ExecuteNotQuery("DROP DATABASE `" + MySqlHelper.DbName.Replace("`", "``") + "`");
            // A result of 0 is answered with an error message.
            if (resultAffected == 0)
            {
                return new UserMessage(MsgCategory.ERROR, "Base de donnée non trouvé");
            }

            return new UserMessage(MsgCategory.INFO, "Base de donnée effacé");
        }
    }
}
