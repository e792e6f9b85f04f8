// Stand-in for the DevExpress WPF Charts series types (Series, XYSeries2D, the bar, line, area,
// point, pie, funnel and nested donut series), their labels, line style and models. The class
// hierarchy follows DevExpress where the renderer tests it with "is".
using System.Windows.Media;

namespace DevExpress.Xpf.Charts;

public abstract class Series
{
    public string? DisplayName { get; set; }
    public bool ShowInLegend { get; set; } = true;
    public bool LabelsVisibility { get; set; }
    public ScaleType ArgumentScaleType { get; set; } = ScaleType.Auto;
    public SeriesLabel? Label { get; set; }
    public object? DataSource { get; set; }
    public string ArgumentDataMember { get; set; } = string.Empty;
    public string ValueDataMember { get; set; } = string.Empty;
    public string? LegendTextPattern { get; set; }
}

public class SeriesLabel
{
    public string? TextPattern { get; set; }
    public ResolveOverlappingMode ResolveOverlappingMode { get; set; }
}

public enum ResolveOverlappingMode
{
    Default,
    HideOverlapped,
}

/// <summary>Stand-in for DevExpress.Xpf.Charts.ISupportMarker2D.</summary>
public interface ISupportMarker2D
{
    Marker2DModel? MarkerModel { get; set; }
    int MarkerSize { get; set; }
}

public abstract class XYSeries2D : Series
{
    public Brush? Brush { get; set; }
    public AxisY2D? AxisY { get; set; }
}

// Bars
public abstract class Bar2DModel { }
public class BorderlessGradientBar2DModel : Bar2DModel { }

public abstract class BarSeries2D : XYSeries2D
{
    public Bar2DModel? Model { get; set; }
}
public class BarSideBySideSeries2D : BarSeries2D { }
public class BarSideBySideStackedSeries2D : BarSeries2D { }
public class BarSideBySideFullStackedSeries2D : BarSideBySideStackedSeries2D { }
public class WaterfallSeries2D : BarSeries2D { }

// Points and lines
public abstract class MarkerSeries2D : XYSeries2D, ISupportMarker2D
{
    public Marker2DModel? MarkerModel { get; set; }
    public int MarkerSize { get; set; } = 10;
}
public class PointSeries2D : MarkerSeries2D { }

public class LineStyle
{
    public LineStyle() { }
    public LineStyle(int thickness) => Thickness = thickness;
    public int Thickness { get; set; } = 2;
}

public class LineSeries2D : MarkerSeries2D
{
    public bool ShowIsolatedPoints { get; set; }
    public bool MarkerVisible { get; set; }
    public LineStyle? LineStyle { get; set; }
}
public class SplineSeries2D : LineSeries2D { }
public class LineStepSeries2D : LineSeries2D { }
public class LineScatterSeries2D : LineSeries2D { }
public class LineStackedSeries2D : LineSeries2D { }
public class LineFullStackedSeries2D : LineStackedSeries2D { }

// Areas
public class AreaSeries2D : XYSeries2D { }
public class SplineAreaSeries2D : AreaSeries2D { }
public class AreaStepSeries2D : AreaSeries2D { }
public class AreaStackedSeries2D : XYSeries2D { }
public class SplineAreaStackedSeries2D : AreaStackedSeries2D { }
public class AreaStepStackedSeries2D : AreaStackedSeries2D { }
public class AreaFullStackedSeries2D : AreaStackedSeries2D { }
public class SplineAreaFullStackedSeries2D : AreaFullStackedSeries2D { }
public class AreaStepFullStackedSeries2D : AreaFullStackedSeries2D { }

// Radial
public abstract class Pie2DModel { }
public class SimplePie2DModel : Pie2DModel { }

public class PieSeries2D : Series
{
    /// <summary>Non-zero by default, as in DevExpress: only a pie sets it to 0.</summary>
    public double HoleRadiusPercent { get; set; } = 50;
    public Pie2DModel? Model { get; set; }
}
public class NestedDonutSeries2D : PieSeries2D { }
public class FunnelSeries2D : Series { }
