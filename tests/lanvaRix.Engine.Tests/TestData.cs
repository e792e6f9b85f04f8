/*
 * Shared test helpers: one builds a minimal axis template with one series colored from palette
 * index 0, the other creates a fresh temporary directory on each call.
 */
using lanvaRix.Template;
using lanvaRix.Template.Settings;

namespace lanvaRix.Engine.Tests;

internal static class TestData
{
    /// <summary>A line template as ChartEngine.CreateLineTemplate lays it out (that factory is in the windows leg).</summary>
    public static AxisChartTemplate LineTemplate(SeriesChartType defaultType = SeriesChartType.Line,
                                                 ChartTemplateType chartType = ChartTemplateType.Axis)
    {
        var t = new AxisChartTemplate { Name = "Dia: Linie", ChartType = chartType, DefaultSeriesType = defaultType };
        t.Series.Add(new SeriesTemplate { Color = SeriesColorPalette.GetColor(0) });
        return t;
    }

    public static string TempDir()
    {
        // A GUID in "N" format (32 hex digits, no dashes) gives each call its own directory, so
        // tests never share files.
        var dir = Path.Combine(Path.GetTempPath(), "lanvaRixTests_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
