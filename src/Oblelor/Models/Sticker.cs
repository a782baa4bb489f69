namespace Oblelor.Models
{
    /// <summary>A label layout printed for the products (table stickers).</summary>
    public class Sticker : StandardObject
    {
        public string Name { get; set; }
    }
}
