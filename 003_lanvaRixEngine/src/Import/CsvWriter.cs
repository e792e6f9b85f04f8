using System.Globalization;
using System.IO;
using System.Threading;
using lanvaRix.Data;

namespace lanvaRix.Engine.Import;

/// <summary>
/// Writes a <see cref="ChartDataContainer"/> to a delimiter-separated stream.
/// <para/>
/// The destination <see cref="Stream"/> encoding is controlled entirely by
/// <c>options.Encoding</c>.
/// <para>
/// Header row uses each series' <see cref="IDataSeries.Name"/>.
/// String fields are quoted when they contain the delimiter, quote, or newline characters
/// (RFC 4180 compliance).
/// </para>
/// <para>
/// Progress reporting: if <paramref name="progress"/> is non-null, integer percent (0-100)
/// is reported at each rounded percent change, allowing the UI to drive a real progress bar.
/// Cancellation: pass a cancelled <paramref name="ct"/> to abort mid-write.
/// </para>
/// </summary>
internal static class CsvWriter
{
    /// <summary>
    /// Matches one of ColumnTypeDetector's date formats, so exported dates are detected as dates on
    /// re-import.
    /// </summary>
    private const string DateTimeFormat = "dd.MM.yyyy HH:mm:ss";

    /// <summary>
    /// Serialises <paramref name="container"/> to <paramref name="stream"/>.
    /// </summary>
    /// <param name="container">Source data to serialise.</param>
    /// <param name="stream">
    /// Destination stream. Encoding is <c>options.Encoding</c>.
    /// </param>
    /// <param name="options">Delimiter, qualifier, culture and encoding settings.</param>
    /// <param name="progress">Optional progress callback for UI-driven progress bar.</param>
    /// <param name="ct">Cancellation token — checked once per row.</param>
    public static void Write(
        ChartDataContainer container,
        Stream stream,
        CsvImportOptions options,
        IProgress<int>? progress = null,
        CancellationToken ct = default)
    {
        // leaveOpen keeps the caller's stream usable, and disposing the writer flushes it. -1
        // selects the default buffer size.
        using var writer = new StreamWriter(stream, options.Encoding, -1, leaveOpen: true);

        IReadOnlyList<IDataSeries> allSeries = container.GetAllSeries();
        int rows = container.RowCount;

        // ── Header ────────────────────────────────────────────────────────────────
        WriteRow(
            writer,
            allSeries.Select(s => s.Name),
            options.Delimiter,
            options.TextQualifier);

        // ── Data rows ─────────────────────────────────────────────────────────────
        int rowsCount = Math.Max(rows, 1);
        // Starts at -1 so the first data row always reports.
        int lastPercent = -1;

        // With zero rows only the header is written and no progress is reported.
        for (int row = 0; row < rows; row++)
        {
            // Checked before each row. On cancellation, the rows already written are flushed to
            // the stream when the writer is disposed.
            ct.ThrowIfCancellationRequested();

            int r = row;
            // A series shorter than the row count contributes an empty field.
            WriteRow(
                writer,
                allSeries.Select(s =>
                    r < s.ValuesAsObjects.Count
                        ? FormatValue(s.ValuesAsObjects[r], s.DataType, options.Culture)
                        : ""),
                options.Delimiter,
                options.TextQualifier);

            // Report progress on each percent change
            int pct = (row + 1) * 100 / rowsCount;
            // Percent uses integer division. 200 rows report every second row, 50 rows step by 2,
            // and the last row always reports 100.
            if (pct != lastPercent)
            {
                progress?.Report(pct);
                lastPercent = pct;
            }
        }
    }

    private static void WriteRow(
        StreamWriter writer,
        IEnumerable<string> fields,
        char delimiter,
        char qualifier)
    {
        bool first = true;
        foreach (string field in fields)
        {
            if (!first) writer.Write(delimiter);
            WriteField(writer, field, delimiter, qualifier);
            first = false;
        }
        writer.WriteLine();
    }

    private static void WriteField(StreamWriter writer, string value, char delimiter, char qualifier)
    {
        // Without a qualifier, values are written as they are.
        bool needsQuoting = qualifier != default &&
            (value.Contains(delimiter) ||
             value.Contains(qualifier) ||
             value.Contains('\n') ||
             value.Contains('\r'));

        if (needsQuoting)
        {
            writer.Write(qualifier);
            // Qualifiers inside the value are doubled: a"b becomes "a""b".
            writer.Write(value.Replace(qualifier.ToString(), new string(qualifier, 2)));
            writer.Write(qualifier);
        }
        else
        {
            writer.Write(value);
        }
    }

    /// <summary>
    /// Formats a value for CSV output. DateTime uses a fixed invariant format (no Excel misparse);
    /// decimal and floating types use the caller's culture so decimal separators match the user's regional setting.
    /// </summary>
    private static string FormatValue(object? value, SeriesDataType type, CultureInfo culture)
    {
        // Null is written as an empty field, the same as a missing value.
        if (value == null) return "";

        // Culture-formatted numbers can contain the delimiter, such as 1,5 with ','; WriteField
        // then quotes them. Types not listed use ToString() with the current culture.
        return type switch
        {
            SeriesDataType.DateTime => ((DateTime)value).ToString(DateTimeFormat, CultureInfo.InvariantCulture),
            SeriesDataType.Int64    => ((long)value).ToString(CultureInfo.InvariantCulture),
            SeriesDataType.Int32    => ((int)value).ToString(CultureInfo.InvariantCulture),
            SeriesDataType.Decimal  => ((decimal)value).ToString(culture),
            SeriesDataType.Float   => ((float)value).ToString(culture),
            SeriesDataType.Boolean  => ((bool)value).ToString(CultureInfo.InvariantCulture),
            _                       => value.ToString() ?? ""
        };
    }
}
