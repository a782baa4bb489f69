using System.Linq;
using Pos.Shared;

namespace Oblelor.Database
{
    public class DatabaseQuickSelectPage : DatabaseWithNotification<QuickSelectPage>
    {
        public DatabaseQuickSelectPage(CommunicationServer server) : base("QuickSelectPages", server)
        {
        }

        /// <summary>The first page of the point-of-sale screen; created on a new database; Upsert tells the server's clients.</summary>
        public void EnsureDefaultPageExist(CommunicationServer server)
        {
            if (!Find().Any())
            {
                Upsert(new QuickSelectPage { Name = "Page 1" });
            }
        }
    }
}
