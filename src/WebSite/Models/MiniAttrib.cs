using System.Collections.Generic;

namespace WebSite.Models
{
    /// <summary>An attribute the variants of a product are chosen by, for the page's script (id -1: the format).</summary>
    public class MiniAttrib
    {
        public int Id;
        public string Title;
        public List<MiniAttribValue> Values;
    }
}
