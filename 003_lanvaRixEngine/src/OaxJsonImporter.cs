/*
 * Converts a ChartDataContainer to and from a JSON table with three parts: a structureType string,
 * a columns array of name/type objects, and a rows array of row arrays. Export walks the series
 * row by row through a Utf8JsonWriter and writes each cell according to its series' data type.
 * Import reads the stream in 64 KiB chunks with a Utf8JsonReader whose state carries over between
 * chunks. A hand-written state machine over the tokens collects cells column-wise as boxed
 * objects, and each column becomes a typed series only at the end. Type names are the contract
 * between both sides: OaxTypeName, ParseCell and CreateSeries must agree, because CreateSeries
 * unboxes values to the type ParseCell produced for the same name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using lanvaRix.Data;

namespace lanvaRix.Engine;

public static class OaxJsonImporter
{
    /// <summary>
    /// Size of each read from the stream and of the FileStream buffer; a read returning fewer bytes
    /// than this ends the import loop.
    /// </summary>
    private const int ChunkSize = 65536;

    // -------- Export (OAX-Format) --------
    public static void Export(ChartDataContainer container, Stream stream, IProgress<int>? progress = null, CancellationToken ct = default)
    {
        // Disposing the writer at method end flushes what it still buffers into the stream.
        using var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true });
        writer.WriteStartObject();
        writer.WriteString("structureType", "openAnalyzerX JSON Table v1");
        var series = container.GetAllSeries();
        writer.WriteStartArray("columns");
        foreach (var s in series)
        {
            writer.WriteStartObject();
            writer.WriteString("name", s.Name);
            writer.WriteString("type", OaxTypeName(s.DataType));
            writer.WriteEndObject();
        }
        writer.WriteEndArray();

        // An empty container still gets one row: with RowCount 0, rows is 1 and no series has a
        // value at index 0, so that row is all nulls.
        var rows = Math.Max(container.RowCount, 1);
        int lastPct = -1;
        writer.WriteStartArray("rows");
        for (int r = 0; r < rows; r++)
        {
            ct.ThrowIfCancellationRequested();
            writer.WriteStartArray();
            foreach (var s in series)
            {
                // Defensiv gegen Spalten ungleicher Länge: fehlende Werte werden als "null" geschrieben.
                object? v = r < s.ValuesAsObjects.Count ? s.ValuesAsObjects[r] : null;
                WriteValue(writer, v, s.DataType);
            }
            writer.WriteEndArray();
            // Percent of rows done, reported only when it changes; with rows = 3 the reports are
            // 33, 66 and 100.
            int pct = (r + 1) * 100 / rows;
            if (pct != lastPct) { progress?.Report(pct); lastPct = pct; }
        }
        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    /// <summary>
    /// The token is also passed to Task.Run, so an already cancelled token keeps the export from
    /// starting; later cancellation surfaces at the per-row check.
    /// </summary>
    public static Task ExportAsync(ChartDataContainer container, Stream stream, IProgress<int>? progress = null, CancellationToken ct = default)
        => Task.Run(() => Export(container, stream, progress, ct), ct);

    /// <summary>
    /// Any type without its own case is exported as "String", and the importer then reads that
    /// column back as strings.
    /// </summary>
    private static string OaxTypeName(SeriesDataType type) => type switch
    {
        SeriesDataType.Int32 => "Int32",
        SeriesDataType.Int64 => "Int64",
        SeriesDataType.Decimal => "Decimal",
        SeriesDataType.Float => "Float",
        SeriesDataType.DateTime => "DateTime",
        SeriesDataType.Boolean => "Boolean",
        _ => "String"
    };

    /// <summary>
    /// The casts unbox, so each value must be boxed as exactly the type its series declares;
    /// DateTime uses the round-trip "O" format, which ParseCell reads back with RoundtripKind.
    /// </summary>
    private static void WriteValue(Utf8JsonWriter writer, object? value, SeriesDataType type)
    {
        if (value == null) { writer.WriteNullValue(); return; }
        switch (type)
        {
            case SeriesDataType.DateTime: writer.WriteStringValue(((DateTime)value).ToString("O", CultureInfo.InvariantCulture)); break;
            case SeriesDataType.Int64: writer.WriteNumberValue((long)value); break;
            case SeriesDataType.Int32: writer.WriteNumberValue((int)value); break;
            case SeriesDataType.Decimal: writer.WriteNumberValue((decimal)value); break;
            case SeriesDataType.Float: writer.WriteNumberValue((float)value); break;
            case SeriesDataType.Boolean: writer.WriteBooleanValue((bool)value); break;
            default: writer.WriteStringValue(value.ToString() ?? ""); break;
        }
    }

    // -------- Import mit chunkweiser Token-State-Parsing --------
    private static readonly Regex _structureTypeRegex = new(
        @"^openAnalyzerX JSON Table v\d+", RegexOptions.Compiled);

    public static ChartDataContainer Import(string filePath)
    {
        using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, ChunkSize);
        return ImportCore(stream, null, CancellationToken.None);
    }

    /// <summary>
    /// The stream must support Length and, when it has no BOM, Seek, because ImportCore uses both.
    /// </summary>
    public static ChartDataContainer Import(Stream stream) => ImportCore(stream, null, CancellationToken.None);

    public static Task<ChartDataContainer> ImportAsync(string filePath, IProgress<int>? progress = null, CancellationToken ct = default)
        => Task.Run(() =>
        {
            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, ChunkSize);
            return ImportCore(stream, progress, ct);
        }, ct);

    public static Task<ChartDataContainer> ImportAsync(Stream stream, IProgress<int>? progress = null, CancellationToken ct = default)
        => Task.Run(() => ImportCore(stream, progress, ct), ct);

    /// <summary>
    /// Root waits for a top-level property name, the Await states wait for the array after
    /// "columns" or "rows", and the Skip states discard the value of any other property, with
    /// SkipNested counting container depth.
    /// </summary>
    private enum ParseState
    {
        Root,
        ReadStructureType,
        AwaitColumns, InColumnsArray, InColumnObject,
        AwaitRows, InRowsArray, InRow,
        SkipValue, SkipNested
    }

    private static ChartDataContainer ImportCore(Stream stream, IProgress<int>? progress, CancellationToken ct)
    {
        // UTF-8 BOM am Stream-Anfang überspringen, sonst an den Anfang zurückspulen.
        var bom = new byte[3];
        long bomOffset = 0;
        // A short read or non-BOM bytes rewind to position 0, which assumes the JSON starts at the
        // beginning of the stream.
        if (stream.Read(bom, 0, 3) == 3 && bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF)
            bomOffset = 3;
        else
            stream.Seek(0, SeekOrigin.Begin);

        // Base for the progress percentage; the floor of 1 avoids division by zero for an empty or
        // BOM-only stream.
        long fileLength = Math.Max(stream.Length - bomOffset, 1);

        string? structureType = null;
        var columns = new List<(string Name, string TypeName)>();
        var columnValues = new List<List<object?>>();
        bool columnsInitialized = false;

        // Parser-State
        var state = ParseState.Root;
        string? currentProperty = null;
        string? currentColName = null, currentColType = null;
        List<object?>? currentRow = null;
        int rowCellIndex = 0;
        int skipDepth = 0;

        var readBuffer = new byte[ChunkSize];
        byte[] reassembly = Array.Empty<byte>();
        int reassemblyLength = 0;
        long totalProcessed = 0;
        int lastReportedPct = -1;

        // The reader state carries nesting depth and position between chunks, so each new
        // Utf8JsonReader continues where the last one stopped; trailing commas are accepted.
        var readerState = new JsonReaderState(new JsonReaderOptions { AllowTrailingCommas = true });
        bool isFinal = false;
        while (!isFinal)
        {
            ct.ThrowIfCancellationRequested();

            int bytesRead = stream.Read(readBuffer, 0, readBuffer.Length);
            // A read shorter than the buffer is taken as the last chunk and passed as
            // isFinalBlock; when the length is an exact multiple of ChunkSize, one more read
            // returning 0 bytes ends the loop.
            isFinal = bytesRead < readBuffer.Length;

            byte[] processingBuffer;
            // Bytes of a token left incomplete by the previous chunk go in front of the new data,
            // so a token split across the boundary is parsed whole.
            if (reassemblyLength > 0)
            {
                processingBuffer = new byte[reassemblyLength + bytesRead];
                reassembly.AsSpan(0, reassemblyLength).CopyTo(processingBuffer);
                readBuffer.AsSpan(0, bytesRead).CopyTo(processingBuffer.AsSpan(reassemblyLength));
            }
            else
            {
                // A full read with no carry-over is parsed straight from readBuffer without
                // copying, which is why leftover bytes are copied out below before the next Read
                // overwrites it.
                processingBuffer = bytesRead == readBuffer.Length ? readBuffer : readBuffer.AsSpan(0, bytesRead).ToArray();
            }
            int totalInBuffer = reassemblyLength + bytesRead;
            var reader = new Utf8JsonReader(processingBuffer.AsSpan(0, totalInBuffer), isFinal, readerState);

            while (reader.Read())
            {
                switch (state)
                {
                    // Only property names matter at the top level; the document's own StartObject
                    // and EndObject pass through unchanged.
                    case ParseState.Root:
                        if (reader.TokenType == JsonTokenType.PropertyName)
                        {
                            currentProperty = reader.GetString();
                            state = currentProperty switch
                            {
                                "structureType" => ParseState.ReadStructureType,
                                "columns" => ParseState.AwaitColumns,
                                "rows" => ParseState.AwaitRows,
                                _ => ParseState.SkipValue
                            };
                        }
                        break;

                    case ParseState.ReadStructureType:
                        // A JSON null yields null and fails validation later; a number or a
                        // container here makes GetString throw.
                        structureType = reader.GetString();
                        state = ParseState.Root;
                        break;

                    case ParseState.AwaitColumns:
                        if (reader.TokenType == JsonTokenType.StartArray) state = ParseState.InColumnsArray;
                        break;

                    case ParseState.InColumnsArray:
                        if (reader.TokenType == JsonTokenType.StartObject)
                        {
                            currentColName = currentColType = null; currentProperty = null;
                            state = ParseState.InColumnObject;
                        }
                        else if (reader.TokenType == JsonTokenType.EndArray) state = ParseState.Root;
                        break;

                    case ParseState.InColumnObject:
                        if (reader.TokenType == JsonTokenType.PropertyName)
                            currentProperty = reader.GetString();
                        else if (reader.TokenType == JsonTokenType.String)
                        {
                            if (currentProperty == "name") currentColName = reader.GetString();
                            else if (currentProperty == "type") currentColType = reader.GetString();
                        }
                        else if (reader.TokenType == JsonTokenType.EndObject)
                        {
                            // Columns without a name are dropped, and a missing type falls back to
                            // "String".
                            if (!string.IsNullOrEmpty(currentColName))
                                columns.Add((currentColName!, currentColType ?? "String"));
                            state = ParseState.InColumnsArray;
                        }
                        break;

                    case ParseState.AwaitRows:
                        // The header is validated on this token, so a file whose "structureType"
                        // or "columns" comes after "rows" is rejected.
                        if (reader.TokenType == JsonTokenType.StartArray)
                        {
                            // Header-Validierung erfolgt HIER, unmittelbar vor dem Einlesen der Rows.
                            ValidateHeader(structureType, columns);
                            // The flag lets a second "rows" property append to the lists created
                            // the first time rather than add a fresh set.
                            if (!columnsInitialized)
                            {
                                columnValues.AddRange(columns.Select(_ => new List<object?>()));
                                columnsInitialized = true;
                            }
                            state = ParseState.InRowsArray;
                        }
                        break;

                    case ParseState.InRowsArray:
                        if (reader.TokenType == JsonTokenType.StartArray)
                        {
                            currentRow = new List<object?>(columns.Count);
                            rowCellIndex = 0;
                            state = ParseState.InRow;
                        }
                        else if (reader.TokenType == JsonTokenType.EndArray)
                            state = ParseState.Root;
                        break;

                    case ParseState.InRow:
                        if (reader.TokenType == JsonTokenType.EndArray)
                        {
                            while (currentRow!.Count < columns.Count) currentRow.Add(null); // Kurze Rows auffüllen
                            // Short rows are padded with null and surplus cells are never copied:
                            // with three columns, [1] becomes [1, null, null], and the 4 in [1, 2,
                            // 3, 4] is dropped.
                            for (int i = 0; i < columns.Count; i++)
                                columnValues[i].Add(currentRow[i]);
                            currentRow = null;
                            state = ParseState.InRowsArray;
                        }
                        else
                        {
                            // Cells past the last column get no type name, so ParseCell's default
                            // branch handles them before they are discarded.
                            string? typeName = rowCellIndex < columns.Count ? columns[rowCellIndex].TypeName : null;
                            currentRow!.Add(ParseCell(ref reader, typeName));
                            rowCellIndex++;
                        }
                        break;

                    // A primitive value ends the skip at once; a container switches to depth
                    // counting until its matching end token.
                    case ParseState.SkipValue:
                        if (reader.TokenType is JsonTokenType.StartObject or JsonTokenType.StartArray)
                        {
                            skipDepth = 1; state = ParseState.SkipNested;
                        }
                        else state = ParseState.Root;
                        break;

                    case ParseState.SkipNested:
                        if (reader.TokenType is JsonTokenType.StartObject or JsonTokenType.StartArray) skipDepth++;
                        else if (reader.TokenType is JsonTokenType.EndObject or JsonTokenType.EndArray)
                        {
                            if (--skipDepth == 0) state = ParseState.Root;
                        }
                        break;
                }
            }

            // The state must be saved before this reader goes out of scope, since the next chunk's
            // reader resumes from it.
            readerState = reader.CurrentState;
            int consumed = (int)reader.BytesConsumed;
            int leftover = totalInBuffer - consumed;
            // consumed includes the carried-over bytes that were parsed again, so the old
            // reassemblyLength is subtracted before it is updated: with 10 carried bytes and 65540
            // consumed, 65530 new file bytes are counted.
            totalProcessed += consumed - reassemblyLength; // Nur Dateibytes zählen, keine zurückkopierten

            if (leftover > 0)
            {
                reassembly = processingBuffer.AsSpan(consumed, leftover).ToArray();
                reassemblyLength = leftover;
            }
            else
            {
                reassembly = Array.Empty<byte>();
                reassemblyLength = 0;
            }

            if (progress is not null)
            {
                // Capped at 99 so that 100 is reported only once, after the loop finishes.
                int pct = (int)Math.Min(99, totalProcessed * 100 / fileLength);
                if (pct != lastReportedPct) { progress.Report(pct); lastReportedPct = pct; }
            }
        }

        progress?.Report(100);

        // Header-Validierung auch für Dateien ohne "rows"-Abschnitt (leere Tabelle mit Spaltendefinition),
        // zusätzlich zur Prüfung bei AwaitRows oben.
        if (!columnsInitialized)
        {
            ValidateHeader(structureType, columns);
            columnValues.AddRange(columns.Select(_ => new List<object?>()));
        }

        // Each column becomes one series, and each value list holds one entry per row read, since
        // every row is padded or truncated to the column count.
        var container = new ChartDataContainer();
        for (int i = 0; i < columns.Count; i++)
            container.AddSeries(CreateSeries(columns[i].Name, columns[i].TypeName, columnValues[i]));
        return container;
    }

    private static void ValidateHeader(string? structureType, List<(string Name, string TypeName)> columns)
    {
        // The pattern is anchored only at the start, so text after the version digits, as in "v12"
        // or "v1 extra", still passes.
        if (string.IsNullOrEmpty(structureType) || !_structureTypeRegex.IsMatch(structureType))
            throw new InvalidDataException($"File is not a valid OAX JSON Table (structureType: '{structureType}').");
        if (columns.Count == 0)
            throw new InvalidDataException("File contains no column definitions.");
    }

    private static object? ParseCell(ref Utf8JsonReader reader, string? typeName)
    {
        // JSON null gives null for every type; otherwise a token that does not fit the column type
        // also gives null instead of an error, so 3.5 in an Int32 column or "abc" in a Decimal
        // column become nulls.
        if (reader.TokenType == JsonTokenType.Null) return null;
        // "Double" columns are read as decimal and "Guid" as plain strings; for "String" and
        // "Guid", GetString throws on number or boolean tokens, whereas unknown type names keep
        // only string tokens.
        return typeName switch
        {
            "String" or "Guid" => reader.GetString(),
            "DateTime" => reader.TokenType == JsonTokenType.String && DateTime.TryParse(reader.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d) ? d : null,
            "Int32" => reader.TokenType == JsonTokenType.Number && reader.TryGetInt32(out var i32) ? i32 : null,
            "Int64" => reader.TokenType == JsonTokenType.Number && reader.TryGetInt64(out var i64) ? i64 : null,
            "Decimal" or "Double" => reader.TokenType == JsonTokenType.Number && reader.TryGetDecimal(out var dec) ? dec : null,
            "Float" => reader.TokenType == JsonTokenType.Number && reader.TryGetSingle(out var f) ? f : null,
            "Boolean" => reader.TokenType == JsonTokenType.True ? true : reader.TokenType == JsonTokenType.False ? false : null,
            _ => reader.TokenType == JsonTokenType.String ? reader.GetString() : null
        };
    }

    /// <summary>
    /// Each cast unboxes to the type ParseCell produced for the same name, so both switches must
    /// list the same names; unknown names become string series, with any non-string value converted
    /// by ToString.
    /// </summary>
    private static IDataSeries CreateSeries(string name, string typeName, List<object?> values) => typeName switch
    {
        "DateTime" => Fill<DateTime>(name, values, v => (DateTime)v),
        "Int32" => Fill<int>(name, values, v => (int)v),
        "Int64" => Fill<long>(name, values, v => (long)v),
        "Decimal" or "Double" => Fill<decimal>(name, values, v => (decimal)v),
        "Float" => Fill<float>(name, values, v => (float)v),
        "Boolean" => Fill<bool>(name, values, v => (bool)v),
        _ => Fill<string>(name, values, v => v as string ?? v.ToString()!)
    };

    /// <summary>
    /// Null entries go through AddNull, so positions stay aligned with row order; all other values
    /// pass through cast.
    /// </summary>
    private static DataSeries<T> Fill<T>(string name, List<object?> src, Func<object, T> cast)
    {
        var s = new DataSeries<T>(name);
        foreach (var v in src)
        {
            if (v == null) s.AddNull();
            else s.Add(cast(v));
        }
        return s;
    }
}
