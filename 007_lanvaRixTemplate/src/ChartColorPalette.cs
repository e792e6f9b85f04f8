/*
 * Chooses series colors from a template's own list, or from the built-in palette when that list is
 * empty.
 */
using System.ComponentModel;
using lanvaRix.Template.Settings;

namespace lanvaRix.Template;

public class ChartColorPalette
{
    [Browsable(false)]
    public List<PaletteColor> Colors { get; set; } = new();

    /// <summary>
    /// Wraps around by modulo: with three entries, index 4 gives Colors[1]. With no entries, the
    /// index goes to SeriesColorPalette unchanged.
    /// </summary>
    public ChartColor GetColor(int seriesIndex) =>
        Colors.Count == 0
            ? SeriesColorPalette.GetColor(seriesIndex)
            : Colors[seriesIndex % Colors.Count].Color;
}
