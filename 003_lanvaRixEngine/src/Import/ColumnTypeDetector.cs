using lanvaRix.Data;
using System.Globalization;

namespace lanvaRix.Engine.Import;

/// <summary>
/// Streaming column-type detector. Feed rows one at a time; stops analysing a column
/// once its type is settled (bails out early to avoid wasted work).
/// </summary>
internal sealed class ColumnTypeDetector
{
    /// <summary>
    /// Dates are always parsed with the invariant culture, whatever culture the detector was given.
    /// </summary>
    private static readonly string[] DateFormats =
    [
        "dd.MM.yyyy",
        "dd.MM.yyyy HH:mm:ss",
        "dd.MM.yyyy HH:mm",
        "yyyy-MM-dd",
        "yyyy-MM-ddTHH:mm:ss",
        "M/d/yyyy",
        "M/d/yyyy h:mm:ss tt"
    ];

    private readonly bool[] _canDateTime;
    private readonly bool[] _canLong;
    private readonly bool[] _canDecimal;
    private readonly bool[] _finished;
    private readonly CultureInfo _culture;
    private int _finishedCount;

    public ColumnTypeDetector(int columnCount, CultureInfo culture)
    {
        _culture = culture;
        _canDateTime = new bool[columnCount];
        _canLong     = new bool[columnCount];
        _canDecimal  = new bool[columnCount];
        _finished    = new bool[columnCount];
        _finishedCount = 0;

        // Every type starts as a candidate, so a column with no non-blank value reports DateTime.
        for (int i = 0; i < columnCount; i++)
        {
            _canDateTime[i] = true;
            _canLong[i]     = true;
            _canDecimal[i]  = true;
        }
    }

    /// <summary>True once every column has been resolved (stop feeding rows).</summary>
    public bool IsAllFinished => _finishedCount == _canDateTime.Length;

    /// <summary>Feed one sampled row for type-inference. Bails per-column once definitively typed.</summary>
    public void Feed(string[] row)
    {
        // Fields past the column count are ignored; a short row leaves the missing columns
        // untouched.
        int max = Math.Min(row.Length, _canDateTime.Length);
        for (int c = 0; c < max; c++)
        {
            if (_finished[c]) continue;

            string value = row[c];
            // Blank cells rule out no type.
            if (string.IsNullOrWhiteSpace(value)) continue;

            if (_canDateTime[c] && !TryParseDateTime(value))
                _canDateTime[c] = false;

            if (_canLong[c] && !long.TryParse(value, NumberStyles.Integer, _culture, out _))
                _canLong[c] = false;

            if (_canDecimal[c] && !decimal.TryParse(value, NumberStyles.Number, _culture, out _))
                _canDecimal[c] = false;

            // Early bail-out: once no candidate type is left,
            // stop analysing this column.
            if (CountCandidates(c) == 0 || IsStringOnly(c))
            {
                // Finished columns are skipped above, so each is counted once. A column settles
                // only when every candidate type has been ruled out, since a later value may still
                // rule out the last one.
                _finished[c] = true;
                _finishedCount++;
            }
        }
    }

    /// <summary>
    /// Precedence is DateTime, then Int64, then Decimal, so an integer-only column reports Int64
    /// although Decimal also fits.
    /// </summary>
    public SeriesDataType GetDetectedType(int columnIndex)
    {
        if (_canDateTime[columnIndex]) return SeriesDataType.DateTime;
        if (_canLong[columnIndex])     return SeriesDataType.Int64;
        if (_canDecimal[columnIndex])  return SeriesDataType.Decimal;
        return SeriesDataType.String;
    }

    private int  CountCandidates(int i) => (_canDateTime[i] ? 1 : 0) + (_canLong[i] ? 1 : 0) + (_canDecimal[i] ? 1 : 0);
    private bool IsStringOnly(int i)    => !_canDateTime[i] && !_canLong[i] && !_canDecimal[i];

    private static bool TryParseDateTime(string value)
        => DateTime.TryParseExact(value, DateFormats, CultureInfo.InvariantCulture,
               System.Globalization.DateTimeStyles.None, out _);
}
