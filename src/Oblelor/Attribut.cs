using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Pos.Shared;
using WebSite.Models;

namespace Oblelor
{
    /// <summary>An attribute of products, such as size or colour (table attributs).</summary>
    public class Attribut : StandardObject
    {
        private readonly IDatabase _db;

        public Attribut()
        {
        }

        /// <summary>An attribute that Save writes to db.</summary>
        public Attribut(IDatabase db)
        {
            _db = db;
        }

        /// <summary>A product may hold several values of the attribute.</summary>
        public bool CanAssignMultipleValues { get; set; }
        /// <summary>Its values are shown sorted by title (ValuesSorted); the imports set it.</summary>
        public bool SortingAutomatic { get; set; }

        /// <summary>Saves the attribute, giving each new value (id 0) the next free id.</summary>
        public void Save()
        {
            foreach (var value in Values.Where(v => v.Id == 0))
            {
                value.Id = (ushort)(Values.Max(v => (int)v.Id) + 1);
            }
            (_db ?? GlobalDb.DefaultNotNull).Attributs.Upsert(this);
        }

        public string NameFr { get; set; }
        public string NameEn { get; set; }
        /// <summary>The values, in the order they are shown.</summary>
        public List<AttributValue> Values { get; set; } = new List<AttributValue>();
        /// <summary>Attributes are shown by this order.</summary>
        public int DisplayOrder { get; set; }
        /// <summary>The variants of a product are chosen by this attribute.</summary>
        public bool IsMatrix { get; set; }
        public bool VisibleOnline { get; set; }
        /// <summary>The value is added to the product's title (TitleWeb).</summary>
        public bool AddToDescription { get; set; }
        /// <summary>Deleted; undelete (admin/api/deleted-object-undelete) clears it.</summary>
        public bool IsDeleted { get; set; }
        /// <summary>The product page filters the variants by this attribute.</summary>
        public bool FilterProductPage { get; set; }
        /// <summary>Offered as a filter in the left menu of the product listings (the imports set it).</summary>
        public bool FilterLeftMenu { get; set; }
        /// <summary>Sent to the page with the product's data, not listed with the attributes.</summary>
        public bool ExportOnline { get; set; }
        /// <summary>An attribute whose values group this one's (a colour's shade); 0 for none.</summary>
        public int IdAttributeBasedOn { get; set; }
        /// <summary>Offered only to the products of these categories; null for all products.</summary>
        public HashSet<int> IdCategories { get; set; }
        /// <summary>Not offered when a product is created.</summary>
        public bool NotVisibleToNewProduct { get; set; }
        /// <summary>Its id in the shop an import read it from (the PrestaShop attribute group); 0 for not imported.</summary>
        public int ImportRef { get; set; }

        [JsonIgnore]
        public string Name => Translation.Lang == "en" && !string.IsNullOrWhiteSpace(NameEn) ? NameEn : NameFr;

        public override string ToString() => Name;

        public AttributValue GetValue(ushort id) => Values.FirstOrDefault(v => v.Id == id);

        /// <summary>A yes/no field: a product has it or not (it has one value at most, no list to choose from).</summary>
        public bool IsYesOrNo => Values == null || Values.Count <= 1;

        [JsonIgnore]
        public IEnumerable<AttributValue> ValuesSorted => SortingAutomatic ? Values.OrderBy(v => v.Title) : Values;

        /// <summary>The position of each value (by id) in the order they are shown.</summary>
        public Dictionary<ushort, int> GetSortingOrder()
        {
            var order = new Dictionary<ushort, int>();
            foreach (var value in ValuesSorted)
            {
                if (!order.ContainsKey(value.Id))
                {
                    order[value.Id] = order.Count;
                }
            }
            return order;
        }

        /// <summary>The attribute for the page's script; with onlyValuesGiven, only those values (those the products use).</summary>
        public MiniAttrib ToMini(bool onlyValuesGiven, HashSet<ushort> values) => new MiniAttrib
        {
            Id = Id,
            Title = Name,
            Values = ValuesSorted.Where(v => !onlyValuesGiven || (values != null && values.Contains(v.Id)))
                .Select(v => new MiniAttribValue { Id = v.Id, Text = v.Title }).ToList(),
        };
    }
}
