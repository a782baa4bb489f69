using Newtonsoft.Json;

namespace Oblelor
{
    /// <summary>A stored object that knows the database it is saved to (the site's when none is set).</summary>
    public abstract class BaseObj : StandardObject
    {
        [JsonIgnore]
        public IDatabase Db { get; set; }

        [JsonIgnore]
        protected IDatabase DbNotNull => Db ?? GlobalDb.DefaultNotNull;
    }
}
