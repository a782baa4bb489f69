using Oblelor;

namespace Pos.Shared
{
    /// <summary>A page of product buttons of the point-of-sale screen (table QuickSelectPages).</summary>
    public class QuickSelectPage : StandardObject
    {
        public string Name { get; set; }
    }
}
