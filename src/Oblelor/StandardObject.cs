namespace Oblelor
{
    /// <summary>An object stored in its own table as an id and its data.</summary>
    public class StandardObject
    {
        public int Id { get; set; }

        /// <summary>Its kind, as the point-of-sale clients name it (set only for an object that names one to them, as a deletion broadcast).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public Pos.Shared.ObjectType ObjectType { get; set; }

        public StandardObject()
        {
        }

        public StandardObject(Pos.Shared.ObjectType objectType, int id)
        {
            ObjectType = objectType;
            Id = id;
        }
    }
}
