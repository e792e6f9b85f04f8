using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace lanvaRix.Engine.Import;

/// <summary>
/// Low-level streaming (forward-only) RFC4180 CSV reader.
/// Methods <see cref="ReadHeader"/> / <see cref="ReadNextRow"/> each return the parsed
/// fields of one logical record. A single CSV record may span multiple physical lines
/// when a quoted field contains an embedded line-break.
/// <para/>
/// <see cref="EndOfStream"/> and <see cref="StreamPosition"/> are exposed so the caller
/// can report progress and check for early-exit due to cancellation.
/// </summary>
internal sealed class CsvReader : IDisposable
{
    private readonly StreamReader _reader;
    /// <summary>
    /// Sized once from the first record and reused by every ReadNextRow call; callers must copy a
    /// row before reading the next.
    /// </summary>
    private string[]? _rowBuffer;

    private readonly char _delimiter;
    /// <summary>
    /// A default qualifier turns quoting off in record reading and Split, while SplitDynamic
    /// substitutes '"'.
    /// </summary>
    private readonly char _qualifier;

    // ── Public state for progress / cancellation support ─────────────────────

    /// <summary>True when all bytes have been consumed. Poll this from the orchestrator loop.</summary>
    public bool EndOfStream => _reader.EndOfStream;

    /// <summary>Approximate byte position within the source file (FileStream.Position).</summary>
    public long StreamPosition => _reader.BaseStream.Position;

    /// <summary>Total byte length of the source file. Used to derive a 0-100 progress percentage.</summary>
    public long StreamLength => _reader.BaseStream.Length;

    public CsvReader(string filePath, char delimiter, Encoding encoding, char textQualifier = '"')
    {
        _delimiter = delimiter;
        _qualifier = textQualifier;
        // FileShare.ReadWrite allows opening a file concurrently with Excel or another
        // process that has it locked for writing — without it the import would fail.
        var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        // Disposes the file stream when StreamReader construction throws, since nothing else owns
        // it yet.
        try
        {
            // A byte order mark overrides the given encoding.
            _reader = new StreamReader(fileStream, encoding, detectEncodingFromByteOrderMarks: true);
        }
        catch
        {
            fileStream.Dispose();
            throw;
        }
    }

    /// <summary>Returns the column headers from the first logical record, or null if the file is empty.</summary>
    public IReadOnlyList<string>? ReadHeader()
    {
        string? logicalRecord = ReadLineByChar();
        if (logicalRecord == null) return null;

        string?[]? fields = SplitDynamic(logicalRecord, _delimiter, _qualifier, true, false);
        if (fields == null) return null;

        // The header's field count fixes the width of every later row: extra fields are dropped
        // and missing ones stay null.
        _rowBuffer = new string[fields.Length];

        // Ensure no nulls leak into the interface from quoted empty headers
        return Array.ConvertAll(fields, p => p ?? string.Empty);
    }

    public string[]? ReadNextRow()
    {
        string? line = null;
        // Blank physical lines yield null from ReadLineByChar and are skipped, so they never
        // produce a row.
        while (line == null && !_reader.EndOfStream)
            line = this.ReadLineByChar(); // Returns a valid logical row or physical empty row

        if (line == null) return null; // True end of stream

        // Without ReadHeader, the first record sets the width and is returned as its own array,
        // with unquoted empty fields as null.
        if (_rowBuffer == null)
        {
            string[]? noHeaderRow = SplitDynamic(line, _delimiter, _qualifier, true, true);
            if (noHeaderRow == null) return null;
            _rowBuffer = new string[noHeaderRow.Length];
            return noHeaderRow;
        }

        // Clearing stops fields from the previous row surviving in a shorter one.
        Array.Clear(_rowBuffer);

        Split(line.AsSpan(), _delimiter, _qualifier, ref _rowBuffer);
        return _rowBuffer;
    }

    public void Dispose() => _reader.Dispose();

    // ── Custom stream tokenizing ──

    private string? ReadLineByChar()
    {
        // Pre-allocate 256 to avoid massive array re-allocations during character appending
        List<char> buffer = new List<char>(256);
        // Tracks quote parity across the whole record. An escaped pair adds two and leaves the
        // in-quotes state unchanged.
        int rawQualifierCount = 0;

        // State flags for execution logic
        bool escapedNewLineDetected = false;

        while (!_reader.EndOfStream)
        {
            int charCode = _reader.Read();
            char c = (char)charCode;

            // 1. Fast Path: Qualifier Encountered
            if (_qualifier != default && c == _qualifier)
            {
                // Qualifiers stay in the record text; Split removes them later.
                rawQualifierCount++;
                escapedNewLineDetected = false;
                buffer.Add(c);
                continue;
            }

            // Determine current parity state
            bool inQuotes = (rawQualifierCount != 0 && rawQualifierCount % 2 != 0);

            // 2. Character Routing
            if (c == '\r')
            {
                // Preserve inner carriage returns; drop physical ones
                if (inQuotes)
                {
                    // A carriage return outside quotes is dropped, so both CRLF and LF end a
                    // record; a lone CR does not.
                    buffer.Add(c);
                }
            }
            else if (c == '\n')
            {
                if (!inQuotes)
                {
                    // Physical row separator detected -> Terminate record
                    break;
                }

                // Newline inside quotes: map to space to flatten multiline fields
                // Cluster consecutive multi-newlines into a single space
                if (!escapedNewLineDetected)
                {
                    // Each run of newlines inside quotes becomes one space, so the field no longer
                    // spans lines.
                    buffer.Add(' ');
                }

                escapedNewLineDetected = true;
            }
            else
            {
                // Standard data character
                escapedNewLineDetected = false;
                buffer.Add(c);
            }
        }

        // Compile memory buffer into string
        return buffer.Count > 0 ? new string(CollectionsMarshal.AsSpan(buffer)) : null;
    }

    private static void Split(ReadOnlySpan<char> line, char delimiter, char qualifier, ref string[] dest)
    {
        // An empty line leaves the cleared buffer all null.
        if (line.IsEmpty) return;

        bool useQualifier = qualifier != default;

        bool inQuotes = false;
        int destIndex = 0;

        // --- State machine ---
        int fieldStart = 0;
        int fieldLen = 0;

        // Tracks if we are dealing with an unqualified field (lazy allocation)
        int firstQualifierPos = -1;
        bool fieldHasEscapedQualifier = false;

        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];

            if (useQualifier && c == qualifier)
            {
                if (inQuotes)
                {
                    // An escaped pair counts both characters and CommitField collapses it. For
                    // "a""b" the field starts one past the opening quote with length 4, slices
                    // a""b and yields a"b.
                    if (i + 1 < line.Length && line[i + 1] == qualifier)
                    {
                        // Escaped double-quote ("") -> Skip to avoid early inQuotes = false
                        fieldLen += 2;
                        i++;
                        fieldHasEscapedQualifier = true;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                else
                {
                    inQuotes = true;
                    if (firstQualifierPos < 0)
                    {
                        firstQualifierPos = i;
                        fieldStart++; // Deflect buffer start index past the qualifier
                    }
                }
            }
            else if (c == delimiter && !inQuotes)
            {
                // Fields beyond the buffer width are counted but not stored.
                if (destIndex < dest.Length)
                    dest[destIndex] = CommitField(line, fieldStart, fieldLen, fieldHasEscapedQualifier, firstQualifierPos);

                destIndex++;
                fieldStart = i + 1;
                fieldLen = 0;
                firstQualifierPos = -1;
                fieldHasEscapedQualifier = false;
            }
            else
            {
                fieldLen++;
            }
        }

        // Process final trailing column space
        if (destIndex < dest.Length)
            dest[destIndex] = CommitField(line, fieldStart, fieldLen, fieldHasEscapedQualifier, firstQualifierPos);
    }

    // ==========================================================
    // Helper function to isolate allocation logic specifically
    // ==========================================================
    private static string? CommitField(ReadOnlySpan<char> line, int start, int len, bool hasEscaped, int firstQualPos)
    {
        if (len > 0)
        {
            return hasEscaped
                ? line.Slice(start, len).ToString().Replace(new string(line[firstQualPos], 2), line[firstQualPos].ToString())
                : line.Slice(start, len).ToString();
        }

        // Return empty string if qualifier was visited; null if unqualified, unresolved empty field
        return firstQualPos >= 0 ? string.Empty : null;
    }
    private static string?[]? SplitDynamic(string line, char delimiter, char qualifier, bool removeQualifiers, bool emptyIsNull = false)
    {
        // Null or empty input yields null, which callers treat as no record.
        if (string.IsNullOrEmpty(line)) return null;
        if (qualifier == default) qualifier = '"';

        // State Tracking Variables
        string[] fields = new string[1];
        int currentIndex = 0;
        bool inQuotes = false;
        bool hadQualifier = false; // Tracks if current field was opened with a qualifier

        foreach (char c in line)
        {
            if (c == qualifier)
            {
                if (inQuotes)
                {
                    // Closing qualifier
                    inQuotes = false;

                    if (!removeQualifiers)
                        fields[currentIndex] += c;
                }
                else
                {
                    inQuotes = true;
                    hadQualifier = true;

                    if (!removeQualifiers)
                        fields[currentIndex] += c;
                }
            }
            else if (c == delimiter && !inQuotes)
            {
                // If we hit a delimiter outside of quotes, close out the current field 
                // and establish flags so subsequent empty fields aren't bound to this one.
                fields[currentIndex] = ResolveField(fields[currentIndex], hadQualifier, emptyIsNull);

                // Reset memory tracker flags for the absolute next column
                hadQualifier = false;

                // Grows by one slot per delimiter outside quotes, so the field count is that
                // number plus one.
                Array.Resize(ref fields, currentIndex + 2);
                currentIndex++;
            }
            else
            {
                // Fields are built by concatenation onto a null start; a field that collected
                // nothing stays null until ResolveField.
                fields[currentIndex] += c;
            }
        }

        // Process final column at the absolute end of the string
        fields[currentIndex] = ResolveField(fields[currentIndex], hadQualifier, emptyIsNull);

        return fields;
    }

    /// <summary>
    /// Resolves the raw text of a field.
    /// A quoted field that collected no characters (e.g. a bare "" pair) is returned as an empty string;
    /// an unquoted empty field becomes null when <paramref name="emptyIsNull"/> is set, otherwise an empty string.
    /// </summary>
    private static string? ResolveField(string? raw, bool hadQualifier, bool emptyIsNull)
    {
        // Source text was extracted successfully
        if (raw != null) return raw;

        // A qualified (quoted) empty field is an empty string.
        if (hadQualifier) return string.Empty;

        // Unqualified empty field handling:
        return emptyIsNull ? null : string.Empty;
    }
}
