/*
 * Maps a PrestaShop language id to en or fr. Both ids are looked up in ps_lang on first use and
 * cached in static fields.
 */
using Oblelor;
using MySql.Data.MySqlClient;

namespace WebSite.Admin.import.PrestaShop
{
    public class PrestaShopUtil
    {
        public const string TablePrefix = "ps_";

        static int _idLangEn = 0;
        static int _idLangFr = 0;

        public static string GetLang(object idLang)
        {
            // The lookup runs while the cached English id is 0, so if no en row exists, both
            // queries run again on every call. Ids that match neither language return null.
            if (_idLangEn == 0)
            {
                _idLangEn = WebSite.Sql.DbNullToInt(MySqlHelper.ExecuteScalar("select id_lang from ps_lang where iso_code = 'en'"));
                _idLangFr = WebSite.Sql.DbNullToInt(MySqlHelper.ExecuteScalar("select id_lang from ps_lang where iso_code = 'fr'"));
            }
            var id = Pos.Shared.Util.ToInt(idLang);
            if (id == _idLangEn)
            {
                return "en";
            }
            else if (id == _idLangFr)
            {
                return "fr";
            }
            else
            {
                return null;
            }
        }
    }
}
