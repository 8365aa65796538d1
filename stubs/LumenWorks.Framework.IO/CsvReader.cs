/*
 * Stand-in for LumenWorks.Framework.IO.Csv.CsvReader, which no package registry serves: only the
 * members that BrideRia calls, handing on to the framework's TextFieldParser.
 */
using System;
using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace LumenWorks.Framework.IO.Csv
{
    public class CsvReader : IDisposable
    {
        private readonly TextFieldParser parser;
        private readonly string[] headers;
        private string[] pending;
        private string[] current;

        public CsvReader(TextReader reader, bool hasHeaders)
        {
            parser = new TextFieldParser(reader) { TextFieldType = FieldType.Delimited, HasFieldsEnclosedInQuotes = true };
            parser.SetDelimiters(",");
            pending = parser.ReadFields();
            FieldCount = pending == null ? 0 : pending.Length;
            if (hasHeaders)
            {
                headers = pending;
                pending = null;
            }
        }

        public int FieldCount { get; }

        public string[] GetFieldHeaders()
        {
            return headers ?? new string[0];
        }

        public bool ReadNextRecord()
        {
            current = pending ?? parser.ReadFields();
            pending = null;
            return current != null;
        }

        public string this[int field]
        {
            // In this stub, a record shorter than FieldCount throws IndexOutOfRangeException here;
            // LumenWorks by default throws MissingFieldCsvException for it.
            get { return current[field]; }
        }

        public void Dispose()
        {
            parser.Dispose();
        }
    }
}
