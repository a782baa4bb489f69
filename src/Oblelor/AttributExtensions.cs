using System.Collections.Generic;
using System.Linq;
using Oblelor.Database;

namespace Oblelor
{
    /// <summary>Attributes in the order they are shown (DisplayOrder, then name).</summary>
    public static class AttributExtensions
    {
        public static IEnumerable<Attribut> SortAttribs(this IEnumerable<Attribut> attributs) =>
            attributs.Where(a => a != null).OrderBy(a => a.DisplayOrder).ThenBy(a => a.Name);

        /// <summary>The ids of the attributes, in the order they are shown; ids of no attribute are dropped.</summary>
        public static IEnumerable<int> SortAttribsId(this DatabaseWithNotification<Attribut> table, IEnumerable<int> ids) =>
            ids.Select(table.Cache).SortAttribs().Select(a => a.Id);
    }
}
