// Stand-in for the DevExpress WPF Charts chart title, legend and legend title (Title, Legend,
// LegendTitle, HorizontalPosition, VerticalPosition): plain properties that keep what is set.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Charts;

public class Title
{
    public object? Content { get; set; }
    public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Center;
    public DataTemplate? ContentTemplate { get; set; }
}

public class Legend
{
    public bool? Visible { get; set; }
    public LegendTitle? Title { get; set; }
    public HorizontalPosition HorizontalPosition { get; set; } = HorizontalPosition.RightOutside;
    public VerticalPosition VerticalPosition { get; set; } = VerticalPosition.Top;
    public Orientation Orientation { get; set; } = Orientation.Vertical;
}

public class LegendTitle
{
    public object? Content { get; set; }
    public HorizontalAlignment HorizontalAlignment { get; set; }
}

public enum HorizontalPosition
{
    LeftOutside,
    Left,
    Center,
    Right,
    RightOutside,
}

public enum VerticalPosition
{
    TopOutside,
    Top,
    Center,
    Bottom,
    BottomOutside,
}
