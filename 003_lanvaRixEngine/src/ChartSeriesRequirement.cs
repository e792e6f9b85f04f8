/*
 * Declares a record naming a chart series, its role, and suggested data types.
 */
using lanvaRix.Data;
namespace lanvaRix.Engine {
    public sealed record ChartSeriesRequirement(
        string Name,
        ChartSeriesRole Role,
        IReadOnlyList<SeriesDataType> SuggestedTypes);
}
