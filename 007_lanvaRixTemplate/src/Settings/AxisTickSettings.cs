/*
 * Groups the tick and grid-line options for one axis into major and minor sets. By default only
 * the major ticks show. Grid lines and minor ticks start switched off, yet their colors and the
 * minor count already hold values for when they are turned on.
 */
using System.ComponentModel;

namespace lanvaRix.Template.Settings;

public class AxisTickSettings
{
    [Category("Major-Ticks")]
    [DisplayName("Interval")]
    [Description("Abstand zwischen Major-Ticks – leer lassen für automatische Berechnung")]
    public double? MajorInterval { get; set; }

    [Category("Major-Ticks")]
    [DisplayName("Ticks anzeigen")]
    public bool ShowMajorTicks { get; set; } = true;

    [Category("Major-Grid")]
    [DisplayName("Gridlinien anzeigen")]
    public bool ShowMajorGridLines { get; set; } = false;

    /// <summary>
    /// This is nullable but starts with a preset color, so null appears only when assigned
    /// explicitly, and code that reads it must handle that case. The same holds for the minor
    /// color.
    /// </summary>
    [Category("Major-Grid")]
    [DisplayName("Farbe")]
    [Description("Farbe der Major-Gridlinien (Alpha-Kanal für Transparenz nutzbar)")]
    public ChartColor? MajorGridLineColor { get; set; } = ChartColor.GridLineMajor;

    [Category("Minor-Ticks")]
    [DisplayName("Ticks anzeigen")]
    public bool ShowMinorTicks { get; set; } = false;

    [Category("Minor-Ticks")]
    [DisplayName("Anzahl")]
    [Description("Anzahl Minor-Ticks zwischen zwei Major-Ticks")]
    public int MinorTickCount { get; set; } = 4;

    [Category("Minor-Grid")]
    [DisplayName("Gridlinien anzeigen")]
    public bool ShowMinorGridLines { get; set; } = false;

    [Category("Minor-Grid")]
    [DisplayName("Farbe")]
    [Description("Farbe der Minor-Gridlinien (Alpha-Kanal für Transparenz nutzbar)")]
    public ChartColor? MinorGridLineColor { get; set; } = ChartColor.GridLineMinor;
}
