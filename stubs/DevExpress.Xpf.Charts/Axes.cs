// Stand-in for the DevExpress WPF Charts axes (Axis2D, AxisX2D, AxisY2D, SecondaryAxisY2D), their
// titles, labels, ranges and scale options: plain properties that keep what is set.
using System.Windows.Media;

namespace DevExpress.Xpf.Charts;

public abstract class Axis2D
{
    public AxisTitle? Title { get; set; }
    public AxisLabel? Label { get; set; }
    public bool Logarithmic { get; set; }
    public double LogarithmicBase { get; set; } = 10;
    public Range? WholeRange { get; set; }
    public bool GridLinesVisible { get; set; }
    public bool GridLinesMinorVisible { get; set; }
    public bool TickmarksVisible { get; set; } = true;
    public bool TickmarksMinorVisible { get; set; }
    public int MinorCount { get; set; } = 4;
    public Brush? GridLinesBrush { get; set; }
    public Brush? GridLinesMinorBrush { get; set; }

    /// <summary>Stands in for the attached property Axis2D.ResolveOverlappingOptions.</summary>
    public static void SetResolveOverlappingOptions(AxisLabel label, AxisLabelResolveOverlappingOptions options)
        => label.ResolveOverlappingOptions = options;
}

public class AxisX2D : Axis2D
{
    public CrosshairAxisLabelOptions? CrosshairAxisLabelOptions { get; set; }
    public QualitativeScaleOptions? QualitativeScaleOptions { get; set; }
    public ContinuousDateTimeScaleOptions? DateTimeScaleOptions { get; set; }
}

public class AxisY2D : Axis2D
{
    public ContinuousNumericScaleOptions? NumericScaleOptions { get; set; }
}

public class SecondaryAxisY2D : AxisY2D
{
}

public class AxisTitle
{
    public object? Content { get; set; }
}

public class AxisLabel
{
    public string? TextPattern { get; set; }
    public double Angle { get; set; }
    public AxisLabelResolveOverlappingOptions? ResolveOverlappingOptions { get; set; }
}

public class AxisLabelResolveOverlappingOptions
{
    public bool AllowRotate { get; set; }
    public bool AllowStagger { get; set; }
    public bool AllowHide { get; set; }
    public int MinIndent { get; set; }
}

public class CrosshairAxisLabelOptions
{
    public string? Pattern { get; set; }
}

public class Range
{
    public SideMarginSizeUnit SideMarginSizeUnit { get; set; }
    public double StartSideMargin { get; set; }
    public double EndSideMargin { get; set; }
    public object? MinValue { get; set; }
    public object? MaxValue { get; set; }
}

public enum SideMarginSizeUnit
{
    AxisUnits,
    AxisRangePercentage,
}

public abstract class ScaleOptionsBase
{
    public bool AutoGrid { get; set; } = true;
}

public class QualitativeScaleOptions : ScaleOptionsBase
{
    public int GridSpacing { get; set; } = 1;
}

public class ContinuousNumericScaleOptions : ScaleOptionsBase
{
    public double GridSpacing { get; set; } = 1;
}

public class ContinuousDateTimeScaleOptions : ScaleOptionsBase
{
}

public enum ScaleType
{
    Auto,
    Qualitative,
    Numerical,
    DateTime,
}
