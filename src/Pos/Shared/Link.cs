using WebSite;

namespace Pos.Shared
{
    /// <summary>A link of the setting Links.</summary>
    public class Link
    {
        public Bilingual Title { get; set; }
        public Bilingual Url { get; set; }
    }
}
