/*
 * Holds a fixed built-in list of 32 colors, each with full alpha, and maps any series index onto
 * it by wrapping around, so any number of series gets a color. ChartColorPalette falls back to
 * this list when a template defines no colors of its own.
 */
namespace lanvaRix.Template;

public static class SeriesColorPalette
{
    /// <summary>
    /// Order matters: GetColor indexes by position, so inserting or reordering entries changes the
    /// color that each existing series index receives.
    /// </summary>
    public static readonly IReadOnlyList<ChartColor> Colors =
    [
        ChartColor.FromArgb(0xFF, 0x1E, 0x88, 0xE5), // Blau
        ChartColor.FromArgb(0xFF, 0xE5, 0x39, 0x35), // Rot
        ChartColor.FromArgb(0xFF, 0x43, 0xA0, 0x47), // Grün
        ChartColor.FromArgb(0xFF, 0xFB, 0x8C, 0x00), // Orange
        ChartColor.FromArgb(0xFF, 0x8E, 0x24, 0xAA), // Lila
        ChartColor.FromArgb(0xFF, 0x00, 0x89, 0x7B), // Petrol
        ChartColor.FromArgb(0xFF, 0xF4, 0x51, 0x1E), // Tiefenorange
        ChartColor.FromArgb(0xFF, 0x39, 0x49, 0xAB), // Indigo
        ChartColor.FromArgb(0xFF, 0x03, 0x9B, 0xE5), // Hellblau
        ChartColor.FromArgb(0xFF, 0xAF, 0xB4, 0x2B), // Olivgrün
        ChartColor.FromArgb(0xFF, 0xD8, 0x1B, 0x60), // Pink
        ChartColor.FromArgb(0xFF, 0x00, 0xAC, 0xC1), // Türkis
        ChartColor.FromArgb(0xFF, 0xF9, 0xA8, 0x25), // Gelb-Orange
        ChartColor.FromArgb(0xFF, 0x6D, 0x4C, 0x41), // Braun
        ChartColor.FromArgb(0xFF, 0x54, 0x6E, 0x7A), // Blaugrau
        ChartColor.FromArgb(0xFF, 0x5E, 0x35, 0xB1), // Tiefviolett
        ChartColor.FromArgb(0xFF, 0x64, 0xB5, 0xF6), // Hellblau (variiert)
        ChartColor.FromArgb(0xFF, 0xE5, 0x73, 0x73), // Hellrot
        ChartColor.FromArgb(0xFF, 0x81, 0xC7, 0x84), // Hellgrün
        ChartColor.FromArgb(0xFF, 0xFF, 0xB7, 0x4D), // Apricot
        ChartColor.FromArgb(0xFF, 0xBA, 0x68, 0xC8), // Hellviolett
        ChartColor.FromArgb(0xFF, 0x4D, 0xB6, 0xAC), // Mint
        ChartColor.FromArgb(0xFF, 0xFF, 0x8A, 0x65), // Korallrot
        ChartColor.FromArgb(0xFF, 0x79, 0x86, 0xCB), // Flieder
        ChartColor.FromArgb(0xFF, 0x4F, 0xC3, 0xF7), // Cyan
        ChartColor.FromArgb(0xFF, 0xD4, 0xE1, 0x57), // Lime
        ChartColor.FromArgb(0xFF, 0xF4, 0x8F, 0xB1), // Altrosa
        ChartColor.FromArgb(0xFF, 0x4D, 0xD0, 0xE1), // Himmelblau
        ChartColor.FromArgb(0xFF, 0xFF, 0xD5, 0x4F), // Gold
        ChartColor.FromArgb(0xFF, 0xA1, 0x87, 0x7F), // Mokka
        ChartColor.FromArgb(0xFF, 0x90, 0xA4, 0xAE), // Graublau
        ChartColor.FromArgb(0xFF, 0x95, 0x75, 0xCD),  // Lavendel
    ];

    /// <summary>
    /// Expects a non-negative index, because C# % keeps the sign of the dividend, so -1 % 32 is -1.
    /// Index 33 gives 33 % 32 = 1, the second entry, so indices 1 and 33 share a color.
    /// </summary>
    public static ChartColor GetColor(int seriesIndex) =>
        Colors[seriesIndex % Colors.Count];
}
