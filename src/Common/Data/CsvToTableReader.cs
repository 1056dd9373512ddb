/*
 * Reads separator-delimited text line by line into a DataTable, adding columns only when data
 * lines need them. Parse(Stream) and Parse(string) wrap their input as a TextReader and pass it to
 * Parse(TextReader). That method runs a small state machine: an optional header line is kept as
 * names, and every later line becomes one row. An instance can parse only once, because the state
 * is not reset afterwards.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace Common.Data;

public class CsvToTableReader
{
    // statemachine
    protected enum CsvState: int { initial, names, data, final }

    public DataTable Table { get; }
    public char ColumnSeparator { get; set; }
    public Encoding Encoding { get; set; }
    public bool HasColumnNames { get; set; } // first record are names
    protected CsvState State { get; set; }

    /*==========================================================================
      CONSTRUCTOR
     */
    public CsvToTableReader() =>
        (Table, ColumnSeparator, Encoding) = (new (), ';', Encoding.UTF8);

    /*==========================================================================
      API
     */
    public CsvToTableReader Parse(Stream argument)
    {
        // Disposing this StreamReader also closes the caller's stream, so the stream cannot be
        // used after Parse returns.
        using var reader = new StreamReader(argument, Encoding);

        return Parse(reader);
    }

    public CsvToTableReader Parse(string text) => Parse(new StringReader(text));

    /* RFC4180: https://tools.ietf.org/html/rfc4180; No support for quotes */
    public CsvToTableReader Parse(TextReader reader)
    {
        // A finished run leaves State at names or data, so a second call on the same instance
        // throws here.
        if (CsvState.initial != State)
            throw new InvalidOperationException($"E3016-04: CSV parsing fails in state {State}.");

        string[]? names = null;

        for (State = HasColumnNames ? CsvState.names : CsvState.data; reader.ReadLine() is string record;) {
            if (CsvState.names == State) {
                names = record.Split(ColumnSeparator);
                State = CsvState.data;
            }
            else {
                var fields = record.Split(ColumnSeparator);
                var row = Table.NewRow();

                for (var i = 0; i < fields.Length; ++i) {
                    // Columns are created only while reading data lines, so a header with no data
                    // lines yields no columns at all. For the header "a;;a" the columns become
                    // "a", "__1" and "a_2". Fields beyond the header get the DataTable's default
                    // column names.
                    if (i >= Table.Columns!.Count) {
                        if (names is not null && i < names.Length) {
                            string name = names[i];

                            if (string.IsNullOrEmpty(name))
                                name = $"__{i}";
                            else if (Table.Columns.Contains(name))
                                name += $"_{i}";

                            Table.Columns.Add(name);
                        }
                        else
                            Table.Columns.Add();
                    }

                    row[i] = NormalizeFieldValue(fields[i]);
                }

                Table.Rows.Add(row);
            }
        }

        return this;
    }

    /*==========================================================================
      IMPLEMENTATION
     */
    private string NormalizeFieldValue(string argument)
    {
        if (string.IsNullOrWhiteSpace(argument))
            return null;

        return argument.Trim();
    }
}
