namespace lanvaRix.Engine;

/// <summary>
/// Identifies the functional role of a series column.
/// </summary>
public enum ChartSeriesRole
{
    /// <summary>
    /// Argument marks the column for the x axis; Value marks a plotted series.
    /// </summary>
    Argument,
    Value,
}
