using Oblelor;
using System.Web.UI;

namespace WebSite.Admin
{
    public class AdminPage : Page
    {
        public ISettings Settings { get { return Db.Settings; } }
        protected IDatabase Db = GlobalDb.DefaultNotNull;
        protected void EnsurePermission(Pos.Shared.Permission permission)
        {
            SessionVariable.EnsurePermission(permission);
        }
    }
}
