using System.Collections.Generic;
using Newtonsoft.Json;
using Pos.Shared;

namespace Oblelor
{
    /// <summary>A value of an attribute (a size, a colour), numbered within its attribute.</summary>
    public class AttributValue
    {
        public ushort Id { get; set; }
        public string TitleFr { get; set; }
        public string TitleEn { get; set; }
        /// <summary>The values of the attribute this one is based on (Attribut.IdAttributeBasedOn) that this value stands for.</summary>
        public HashSet<ushort> ReferenceValues { get; set; }
        /// <summary>Its id in the shop an import read it from (the PrestaShop attribute); 0 for not imported.</summary>
        public int ImportRef { get; set; }

        public string GetTitle(string lang) => lang == "en" && !string.IsNullOrWhiteSpace(TitleEn) ? TitleEn : TitleFr;

        [JsonIgnore]
        public string Title => GetTitle(Translation.Lang);
    }
}
