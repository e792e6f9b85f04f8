using System.Diagnostics.CodeAnalysis;

namespace lanvaRix.Data;

/// <summary>
/// The data series of a chart, in the order they were added; found by name (ordinal).
/// </summary>
public class ChartDataContainer
{
    private readonly List<IDataSeries> _series = new();

    public int SeriesCount => _series.Count;

    /// <summary>
    /// Rows of the longest series; shorter series have no value in the rows past their end.
    /// </summary>
    public int RowCount => _series.Count == 0 ? 0 : _series.Max(s => s.Count);

    public IReadOnlyList<IDataSeries> GetAllSeries() => _series;

    public void AddSeries(IDataSeries series)
    {
        ArgumentNullException.ThrowIfNull(series);
        _series.Add(series);
    }

    public bool ContainsSeries(string name) => TryGetSeries(name, out _);

    public bool TryGetSeries(string name, [NotNullWhen(true)] out IDataSeries? series)
    {
        series = _series.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.Ordinal));
        return series is not null;
    }
}
