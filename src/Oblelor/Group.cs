namespace Oblelor
{
    /// <summary>A group of customers (table groups).</summary>
    public class Group : BaseObj
    {
        public string Name { get; set; }

        public void Save() => DbNotNull.Groups.Upsert(this);
    }
}
