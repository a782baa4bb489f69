using System.Collections.Generic;
using System.Linq;

namespace Oblelor.Views.ProductListing
{
    /// <summary>The attribute filters of a listing: for each attribute shown online, the values its products have (that attribute's filter aside).</summary>
    public class FilterByAttributeController
    {
        private readonly Pos.Shared.ProductListing _listing;

        public FilterByAttributeController(Pos.Shared.ProductListing listing)
        {
            _listing = listing;
        }

        public List<Filter> Compute()
        {
            var filters = new List<Filter>();
            foreach (var attribut in GlobalDb.DefaultNotNull.Attributs.Find().Where(a => a.VisibleOnline).SortAttribs())
            {
                var counts = new Dictionary<ushort, int>();
                foreach (var product in _listing.ProductsWithoutFilter("attr" + attribut.Id))
                {
                    if (product.AttributeValues != null && product.AttributeValues.TryGetValue(attribut.Id, out var values))
                    {
                        foreach (var v in values)
                        {
                            counts[v] = counts.TryGetValue(v, out var n) ? n + 1 : 1;
                        }
                    }
                }
                var filter = new Filter { Id = attribut.Id, Title = attribut.Name };
                filter.Values.AddRange(attribut.ValuesSorted.Where(v => counts.ContainsKey(v.Id)).Select(v => new Value
                {
                    Id = v.Id,
                    Title = v.Title,
                    Count = counts[v.Id],
                    Selected = _listing.AttributFilterContains(attribut.Id, v.Id),
                    Url = _listing.ToUrlToogleAttrib(attribut.Id, v.Id),
                }));
                if (filter.Values.Count > 0)
                {
                    filters.Add(filter);
                }
            }
            return filters;
        }

        /// <summary>An attribute and its values.</summary>
        public class Filter
        {
            public int Id;
            public string Title;
            public List<Value> Values = new List<Value>();
        }

        /// <summary>A value: how many products have it, whether the listing is filtered by it, the address adding or taking it out.</summary>
        public class Value
        {
            public ushort Id;
            public string Title;
            public int Count;
            public bool Selected;
            public string Url;
        }
    }
}
