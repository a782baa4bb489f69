namespace Oblelor
{
    /// <summary>An object stored in its own table as an id and its data.</summary>
    public abstract class StandardObject
    {
        public int Id { get; set; }
    }
}
