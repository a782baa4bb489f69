using System;
using System.Collections.Generic;
using System.Linq;
using Pos.Shared;

namespace Oblelor.Import
{
    /// <summary>The attributes of the products an import sets: found by name (any case), created when missing.</summary>
    public class ImportHelper
    {
        private readonly IDatabase _db;
        private Dictionary<string, Attribut> _byName;

        public ImportHelper(IDatabase db)
        {
            _db = db;
        }

        private Dictionary<string, Attribut> ByName
        {
            get
            {
                if (_byName == null)
                {
                    _byName = new Dictionary<string, Attribut>(StringComparer.CurrentCultureIgnoreCase);
                    foreach (var attribut in _db.Attributs.Find().Where(a => !string.IsNullOrWhiteSpace(a.NameFr)))
                    {
                        _byName[attribut.NameFr.Trim()] = attribut;
                    }
                }
                return _byName;
            }
        }

        /// <summary>The attribute of that name (any case); null when there is none.</summary>
        public Attribut GetAttribut(string name) =>
            !string.IsNullOrWhiteSpace(name) && ByName.TryGetValue(name.Trim(), out var attribut) ? attribut : null;

        /// <summary>The id of the attribute of that name, created (a matrix attribute, shown last) when missing; 0 for no name.</summary>
        public int GetAttributId(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return 0;
            }
            name = name.Trim();
            if (!ByName.TryGetValue(name, out var attribut))
            {
                attribut = new Attribut { NameFr = name, IsMatrix = true, DisplayOrder = ByName.Values.Select(a => a.DisplayOrder).DefaultIfEmpty(0).Max() + 1 };
                _db.Attributs.Upsert(attribut);
                ByName[name] = attribut;
            }
            return attribut.Id;
        }

        /// <summary>Gives the product the value (its title, any case; added to the attribute when missing) of the attribute of that name.</summary>
        public void SetAttribut(Product product, string attributName, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                SetAttribut(product, GetAttributId(attributName), value);
            }
        }

        /// <summary>
        /// Gives the product the value (its title, any case; added to the attribute when missing) of
        /// the attribute, in place of the values it had; nothing for no attribute (0) or a blank value.
        /// </summary>
        public void SetAttribut(Product product, int idAttribut, string value)
        {
            if (idAttribut == 0 || string.IsNullOrWhiteSpace(value))
            {
                return;
            }
            var attribut = ByName.Values.FirstOrDefault(a => a.Id == idAttribut);
            if (attribut == null)
            {
                attribut = _db.Attributs.Get(idAttribut);
                if (attribut == null)
                {
                    return;
                }
                ByName[attribut.NameFr ?? "#" + attribut.Id] = attribut;
            }
            value = value.Trim();
            var attributValue = attribut.Values.FirstOrDefault(v => string.Equals(v.TitleFr, value, StringComparison.CurrentCultureIgnoreCase));
            if (attributValue == null)
            {
                attributValue = new AttributValue { Id = (ushort)(attribut.Values.Select(v => (int)v.Id).DefaultIfEmpty(0).Max() + 1), TitleFr = value };
                attribut.Values.Add(attributValue);
                _db.Attributs.Upsert(attribut);
            }
            if (product.AttributeValues == null)
            {
                product.AttributeValues = new Dictionary<int, HashSet<ushort>>();
            }
            product.AttributeValues[idAttribut] = new HashSet<ushort> { attributValue.Id };
        }
    }
}
