using System.Collections.Generic;

namespace WebSite.Models
{
    /// <summary>A set of info boxes of the home page, for its script (_boxes, _boxes2).</summary>
    public class BoxesApi
    {
        public string Title { get; set; }
        public List<InfoBox> Boxes { get; set; }
    }
}
