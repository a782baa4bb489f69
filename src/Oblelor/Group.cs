namespace Oblelor
{
    /// <summary>A group of customers (table groups).</summary>
    public class Group : StandardObject
    {
        public string Name { get; set; }
    }
}
