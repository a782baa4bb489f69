using System;
using System.Linq;
using LumenWorks.Framework.IO.Csv;

namespace Oblelor
{
    /// <summary>What the imports ask of a CSV reader beyond LumenWorks' own members.</summary>
    public static class CsvReaderExtensions
    {
        /// <summary>The header has a column of that name (any case).</summary>
        public static bool HasColumn(this CsvReader reader, string name) =>
            reader.GetFieldHeaders().Any(h => string.Equals(h, name, StringComparison.CurrentCultureIgnoreCase));
    }
}
