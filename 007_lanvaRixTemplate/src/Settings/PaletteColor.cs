/*
 * Wraps one ChartColor as a palette-list entry, starting from ChartColor.Default.
 */
using System.ComponentModel;

namespace lanvaRix.Template.Settings;

public class PaletteColor
{
    [Category("Palette")]
    [DisplayName("Farbe")]
    [Description("Farbe dieses Palette-Eintrags (Alpha-Kanal für Transparenz nutzbar)")]
    public ChartColor Color { get; set; } = ChartColor.Default;
}
