using Oblelor;

namespace Pos.Shared
{
    /// <summary>A specification of products (table Specifications).</summary>
    public class Specification : StandardObject
    {
        public string Name { get; set; }
        /// <summary>What the customer reads beside the field, and where it stands among the others.</summary>
        public WebSite.Bilingual Label { get; set; }
        public int Order { get; set; }
    }
}
