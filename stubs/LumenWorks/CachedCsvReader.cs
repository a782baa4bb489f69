// Stand-in for LumenWorks' CachedCsvReader (LumenWorks.Framework.IO.Csv), which no package registry
// serves: the reader of the import pages under admin/import/, read forward as CsvReader does (comma-separated).
// Compiled into the site; the parsing is CsvHelper's, through CsvReader.
using System.IO;

namespace LumenWorks.Framework.IO.Csv
{
    public class CachedCsvReader : CsvReader
    {
        public CachedCsvReader(TextReader reader, bool hasHeaders) : base(reader, hasHeaders)
        {
        }
    }
}
