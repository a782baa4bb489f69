/*
 * Base class for admin pages that gives access to the default database and its settings, and
 * checks a permission through the session.
 */
using Oblelor;
using System.Web.UI;

namespace WebSite.Admin
{
    public class AdminPage : Page
    {
        public Pos.Shared.Settings Settings { get { return (Pos.Shared.Settings)Db.Settings; } }
        protected IDatabase Db = GlobalDb.DefaultNotNull;
        protected void EnsurePermission(Pos.Shared.Permission permission)
        {
            SessionVariable.EnsurePermission(permission);
        }
    }
}
