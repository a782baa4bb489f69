using System.Linq;
using Pos.Shared;

namespace Oblelor.Database
{
    public class DatabaseGroup : DatabaseWithNotification<Group>
    {
        public DatabaseGroup(CommunicationServer server) : base("groups", server)
        {
        }

        /// <summary>The group every customer belongs to by default.</summary>
        public void EnsureDefaultGroupExist()
        {
            if (!Find().Any())
            {
                Upsert(new Group { Name = "Régulier" });
            }
        }
    }
}
