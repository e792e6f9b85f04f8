// Stand-in for the DevExpress WPF Charts annotations (Annotation, ChartAnchorPoint,
// AnnotationShapePosition, FreePosition and the alignment enums): plain properties that keep what is set.
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Xpf.Charts;

public class Annotation
{
    public ChartAnchorPoint? AnchorPoint { get; set; }
    public AnnotationShapePosition? ShapePosition { get; set; }
    public object? Content { get; set; }
    public Brush? Background { get; set; }
    public Brush? BorderBrush { get; set; }
    public Thickness BorderThickness { get; set; }
    public Thickness Padding { get; set; }
    public Thickness Margin { get; set; }
}

public class ChartAnchorPoint
{
    public object? X { get; set; }
    public object? Y { get; set; }
}

public abstract class AnnotationShapePosition
{
}

public class FreePosition : AnnotationShapePosition
{
    public IDockTarget? DockTarget { get; set; }
    public AnnotationHorizontalAlignment HorizontalAlignment { get; set; }
    public AnnotationVerticalAlignment VerticalAlignment { get; set; }
}

public enum AnnotationHorizontalAlignment
{
    Left,
    Center,
    Right,
}

public enum AnnotationVerticalAlignment
{
    Top,
    Center,
    Bottom,
}
