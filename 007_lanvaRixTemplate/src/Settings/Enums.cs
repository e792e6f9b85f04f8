/*
 * Defines the choice lists the settings classes use for annotation placement, title alignment,
 * legend placement and per-series chart type.
 */
namespace lanvaRix.Template.Settings;

public enum AnnotationAnchor
{
    ChartCanvas,
    PlotPanel,
}

public enum AnnotationPositionMode
{
    Preset,
    Custom,
}

public enum AnnotationPresetPosition
{
    Top,
    Bottom,
    Left,
    Right,
    LeftTop,
    LeftBottom,
    RightTop,
    RightBottom,
    Center,
}

public enum ChartTitleAlignment
{
    Left,
    Center,
    Right,
}

public enum LegendPosition
{
    TopOutside,
    BottomOutside,
    LeftOutside,
    RightOutside,
    LeftTop,
    LeftBottom,
    RightTop,
    RightBottom,
}

public enum SeriesChartType
{
    /// <summary>
    /// Listed first, so it is also the enum's default value. SeriesTemplate starts with it, and its
    /// description says such series take the chart's type.
    /// </summary>
    UseChartDefault,
    Bar,
    StackedBar,
    Line,
    Spline,
    StepLine,
    ScatterLine,
    StackedLine,
    Area,
    SplineArea,
    StepArea,
    StackedArea,
    StackedSplineArea,
    StackedStepArea,
    Point,
    Waterfall,
    FullStackedBar,
    FullStackedLine,
    FullStackedArea,
    FullStackedSplineArea,
    FullStackedStepArea,
}
