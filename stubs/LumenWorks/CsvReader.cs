// Stand-in for LumenWorks' CsvReader (LumenWorks.Framework.IO.Csv, the "Fast CSV Reader"), which no
// package registry serves: the members the import pages call, with LumenWorks' defaults (quote and
// escape '"', comment lines starting with '#', unquoted values trimmed, empty lines skipped, a field
// missing from a short record raising MissingFieldCsvException, extra fields ignored, a header named
// twice raising ArgumentException). The parsing itself is handed on to the CsvHelper package.
// Compiled into the site.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace LumenWorks.Framework.IO.Csv
{
    public class CsvReader : IDisposable
    {
        private readonly CsvParser _parser;
        private readonly bool _hasHeaders;
        private string[] _headers;
        private string[] _record;
        private bool _started;

        public CsvReader(TextReader reader, bool hasHeaders) : this(reader, hasHeaders, ',')
        {
        }

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter)
        {
            _hasHeaders = hasHeaders;
            _parser = new CsvParser(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = delimiter.ToString(),
                HasHeaderRecord = false,
                AllowComments = true,
                Comment = '#',
                TrimOptions = TrimOptions.Trim,
                WhiteSpaceChars = delimiter == ' ' ? new char[0] : new[] { ' ' },
                IgnoreBlankLines = false,
                BadDataFound = null,
                DetectColumnCountChanges = false,
            });
        }

        /// <summary>What a malformed record (one missing fields) does: raise MissingFieldCsvException when read (by default), or be skipped (AdvanceToNextLine).</summary>
        public ParseErrorAction DefaultParseErrorAction { get; set; } = ParseErrorAction.ThrowException;

        /// <summary>Skip the lines that hold nothing (true by default).</summary>
        public bool SkipEmptyLines { get; set; } = true;

        /// <summary>The number of fields: of the header, else of the first record.</summary>
        public int FieldCount { get; private set; }

        /// <summary>The field of the current record; a field the record lacks raises MissingFieldCsvException.</summary>
        public string this[int field]
        {
            get
            {
                if (_record == null)
                {
                    throw new InvalidOperationException("No current record.");
                }
                if (field < 0 || field >= FieldCount)
                {
                    throw new ArgumentOutOfRangeException(nameof(field), field, "Field index out of range.");
                }
                if (field >= _record.Length)
                {
                    throw new MissingFieldCsvException(_parser.Row, field);
                }
                return _record[field];
            }
        }

        /// <summary>The field of the current record under that header (any case); a name the header lacks raises ArgumentException.</summary>
        public string this[string field]
        {
            get
            {
                Start();
                var index = _headers == null ? -1 : Array.FindIndex(_headers, h => string.Equals(h, field, StringComparison.CurrentCultureIgnoreCase));
                if (index < 0)
                {
                    throw new ArgumentException("'" + field + "' field header not found.", nameof(field));
                }
                return this[index];
            }
        }

        /// <summary>The header's names (empty without a header).</summary>
        public string[] GetFieldHeaders()
        {
            Start();
            return _headers ?? new string[0];
        }

        /// <summary>Moves to the next record; false at the end of the file.</summary>
        public bool ReadNextRecord()
        {
            var startedNow = !_started;
            Start();
            if (startedNow && !_hasHeaders)
            {
                return _record != null;
            }
            _record = ReadRecord();
            while (_record != null && DefaultParseErrorAction == ParseErrorAction.AdvanceToNextLine && _record.Length < FieldCount)
            {
                _record = ReadRecord();
            }
            return _record != null;
        }

        /// <summary>Copies the fields of the current record to the array (at most FieldCount of them).</summary>
        public void CopyCurrentRecordTo(string[] array)
        {
            if (_record == null)
            {
                throw new InvalidOperationException("No current record.");
            }
            Array.Copy(_record, array, Math.Min(Math.Min(_record.Length, FieldCount), array.Length));
        }

        /// <summary>Reads the header (or the first record, which then stands as current) once.</summary>
        private void Start()
        {
            if (_started)
            {
                return;
            }
            _started = true;
            var first = ReadRecord();
            if (first == null)
            {
                return;
            }
            FieldCount = first.Length;
            if (!_hasHeaders)
            {
                _record = first;
                return;
            }
            var names = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
            foreach (var name in first)
            {
                if (!string.IsNullOrWhiteSpace(name) && !names.Add(name))
                {
                    throw new ArgumentException("'" + name + "' field header not unique.");
                }
            }
            _headers = first;
        }

        private string[] ReadRecord()
        {
            while (_parser.Read())
            {
                var record = _parser.Record;
                if (SkipEmptyLines && record.Length == 1 && record[0].Length == 0 && _parser.RawRecord.Trim('\r', '\n').Length == 0)
                {
                    continue;
                }
                return record;
            }
            return null;
        }

        public void Dispose() => _parser.Dispose();
    }
}
