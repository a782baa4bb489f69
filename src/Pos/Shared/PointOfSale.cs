using System.Collections.Generic;
using Oblelor;
using Oblelor.Database;

namespace Pos.Shared
{
    /// <summary>A point of sale (a cash register) of a store (table pos).</summary>
    public class PointOfSale : StandardObject
    {
        public int IdStore { get; set; }

        /// <summary>All the points of sale.</summary>
        public static List<PointOfSale> Find() => new DatabaseWithNotification<PointOfSale>("pos", CommunicationServer.Current).Find();
    }
}
