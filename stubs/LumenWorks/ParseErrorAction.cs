// Stand-in for LumenWorks' ParseErrorAction (see CsvReader.cs): what the reader does with a malformed record.
namespace LumenWorks.Framework.IO.Csv
{
    public enum ParseErrorAction
    {
        RaiseEvent = 0,
        AdvanceToNextLine = 1,
        ThrowException = 2,
    }
}
