// Stand-in for the DevExpress WPF Charts diagrams and pane (Diagram, XYDiagram2D, SimpleDiagram2D,
// Pane, IDockTarget): WPF elements, as in DevExpress, holding their series and axes in plain properties.
using System.Windows.Controls;

namespace DevExpress.Xpf.Charts;

/// <summary>Stand-in for DevExpress.Xpf.Charts.IDockTarget (what a free annotation docks to).</summary>
public interface IDockTarget
{
}

public abstract class Diagram : Control, IDockTarget
{
    public List<Series> Series { get; } = new();
}

public class SimpleDiagram2D : Diagram
{
}

public class XYDiagram2D : Diagram
{
    public Pane? DefaultPane { get; set; }
    public bool Rotated { get; set; }
    public AxisX2D? AxisX { get; set; }
    public AxisY2D? AxisY { get; set; }
    public List<SecondaryAxisY2D> SecondaryAxesY { get; } = new();
}

public class Pane : Control, IDockTarget
{
}
