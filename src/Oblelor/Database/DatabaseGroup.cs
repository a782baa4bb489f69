using System.Linq;
using Pos.Shared;

namespace Oblelor.Database
{
    public class DatabaseGroup : DatabaseWithNotification<Group>
    {
        public DatabaseGroup(CommunicationServer server) : base("groups", server)
        {
        }

        /// <summary>The group of that name (any case); null for none.</summary>
        public Group GetByName(string name) =>
            Find().FirstOrDefault(g => string.Equals(g.Name?.Trim(), name?.Trim(), System.StringComparison.CurrentCultureIgnoreCase));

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
