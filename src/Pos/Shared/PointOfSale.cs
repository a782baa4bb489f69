using System.Collections.Generic;
using Oblelor;
using Oblelor.Database;

namespace Pos.Shared
{
    /// <summary>A point of sale (a cash register) of a store (table pos).</summary>
    public class PointOfSale : StandardObject
    {
        public string Name { get; set; }
        public int IdStore { get; set; }

        public void Save() => new DatabaseWithNotification<PointOfSale>("pos", CommunicationServer.Current).Upsert(this);

        /// <summary>All the points of sale.</summary>
        public static List<PointOfSale> Find() => new DatabaseWithNotification<PointOfSale>("pos", CommunicationServer.Current).Find();

        /// <summary>The points of sale of the store.</summary>
        public static List<PointOfSale> Find(int idStore) => Find().FindAll(p => p.IdStore == idStore);

        public static PointOfSale Select(int id) => new DatabaseWithNotification<PointOfSale>("pos", CommunicationServer.Current).Get(id);

        /// <summary>The point of sale as the pages name it: its name and id; empty for none.</summary>
        public static string POSToString(PointOfSale pos) => pos == null ? "" : $"{pos.Name} (#{pos.Id})";
    }
}
