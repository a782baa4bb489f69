// Stand-in for LumenWorks' MissingFieldCsvException (LumenWorks.Framework.IO.Csv), which no package
// registry serves: raised by CsvReader when a record lacks a field the header has. Compiled into the site.
using System;

namespace LumenWorks.Framework.IO.Csv
{
    public class MissingFieldCsvException : Exception
    {
        public MissingFieldCsvException(int currentRecordIndex, int currentFieldIndex)
            : base($"The CSV appears to be corrupt near record '{currentRecordIndex}' field '{currentFieldIndex}'.")
        {
        }
    }
}
