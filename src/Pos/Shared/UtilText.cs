using System.Collections.Generic;
using System.Linq;

namespace Pos.Shared
{
    /// <summary>Reading lists written in a text.</summary>
    public static class UtilText
    {
        /// <summary>The items of a comma-separated list ("a, b,,c": a, b, c), trimmed, the blank ones left out.</summary>
        public static List<string> SplitByComma(string text) =>
            (text ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
    }
}
