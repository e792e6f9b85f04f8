namespace lanvaRix.Data;

/// <summary>
/// Untyped view of a data series, as the importers, exporters and renderers read it.
/// </summary>
public interface IDataSeries
{
    string Name { get; }

    SeriesDataType DataType { get; }

    int Count { get; }

    /// <summary>
    /// The values boxed, with null for entries added by AddNull.
    /// </summary>
    IReadOnlyList<object?> ValuesAsObjects { get; }
}
