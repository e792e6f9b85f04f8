// Stand-in for DevExpress.Xpf.Charts.ChartControl (DevExpress WPF Charts, commercial, not available
// here): a WPF control that only holds what the renderer sets, so it can be read back. It draws nothing.
using System.Windows.Controls;

namespace DevExpress.Xpf.Charts;

public class ChartControl : Control
{
    public bool AutoLayout { get; set; } = true;
    public Diagram? Diagram { get; set; }
    public PaletteBase? Palette { get; set; }
    public CrosshairOptions? CrosshairOptions { get; set; }
    public List<Title> Titles { get; } = new();
    public List<Legend> Legends { get; } = new();
    public List<Annotation> Annotations { get; } = new();
}

/// <summary>Stand-in for DevExpress.Xpf.Charts.CrosshairOptions.</summary>
public class CrosshairOptions
{
    public string? GroupHeaderPattern { get; set; }
}
