using Oblelor;

namespace Pos.Shared
{
    /// <summary>A specification of products (table Specifications).</summary>
    public class Specification : StandardObject
    {
        public string Name { get; set; }
    }
}
