/*
 * Lists the eight template kinds and declares read access to the X and Y axis settings, which
 * AxisChartTemplate implements.
 */
using lanvaRix.Template.Settings;

namespace lanvaRix.Template;

public enum ChartTemplateType
{
    Axis,
    FullStackedAxis,
    HorizontalAxis,
    HorizontalFullStackedAxis,
    Pie,
    Donut,
    Funnel,
    NestedDonut,
}

public interface IHasAxes
{
    AxisSettings XAxis { get; }
    AxisSettings YAxis { get; }
}
