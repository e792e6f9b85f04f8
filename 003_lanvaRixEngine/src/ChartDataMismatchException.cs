namespace lanvaRix.Engine;

/// <summary>
/// Thrown when the data container has data bindings
/// for which no matching data series could be found.
/// </summary>
public sealed class ChartDataMismatchException : Exception
{
    /// <summary>Mappings that could not be resolved.</summary>
    public IReadOnlyList<string> MissingMappings { get; }

    internal ChartDataMismatchException(IReadOnlyList<string> missing)
        : base(BuildMessage(missing))
    {
        MissingMappings = missing;
    }

    /// <summary>
    /// Each missing mapping gets its own indented bullet line under the header; an empty list
    /// yields only the header.
    /// </summary>
    private static string BuildMessage(IReadOnlyList<string> missing) =>
        "Folgende Zuordnungen fehlen im Daten-Container:\n" +
        string.Join("\n", missing.Select(m => "  • " + m));
}
