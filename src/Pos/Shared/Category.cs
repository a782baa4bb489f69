using Oblelor;

namespace Pos.Shared
{
    /// <summary>A category of products (table category); the root is #1.</summary>
    public class Category : StandardObject
    {
        public string Title { get; set; }
    }
}
