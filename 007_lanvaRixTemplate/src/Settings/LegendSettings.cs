/*
 * Holds whether the legend shows, its heading and its placement, which starts visible, untitled
 * and at RightTop. LegendPosition names four outside placements and four corners.
 */
using System.ComponentModel;

namespace lanvaRix.Template.Settings;

public class LegendSettings
{
    [Category("Allgemein")]
    [DisplayName("Sichtbar")]
    [Description("Legende ein- oder ausblenden")]
    public bool Visible { get; set; } = true;

    [Category("Allgemein")]
    [DisplayName("Titel")]
    [Description("Überschrift der Legende")]
    public string Title { get; set; } = string.Empty;

    [Category("Allgemein")]
    [DisplayName("Position")]
    [Description("Platzierung der Legende im Chart")]
    public LegendPosition Position { get; set; } = LegendPosition.RightTop;
}
