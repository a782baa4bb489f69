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
    }
}
