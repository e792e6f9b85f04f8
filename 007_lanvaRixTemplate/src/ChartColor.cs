/*
 * Stores a color as four separate bytes, alpha first, so templates can hold colors without a
 * drawing library; named presets supply the starting colors for series, palettes, grid lines and
 * annotations.
 */
namespace lanvaRix.Template;

/// <summary>
/// ARGB-Farbe ohne GDI-Abhängigkeit.
/// </summary>
public struct ChartColor
{
    public byte A
    {
        get;
        set;
    }
    public byte R
    {
        get;
        set;
    }
    public byte G
    {
        get;
        set;
    }
    public byte B
    {
        get;
        set;
    }

    public ChartColor(byte a, byte r, byte g, byte b)
    {
        A = a;
        R = r;
        G = g;
        B = b;
    }

    public static ChartColor FromArgb(byte a, byte r, byte g, byte b) => new(a, r, g, b);

    /// <summary>
    /// As a struct, an unset ChartColor has every channel zero, alpha included; the settings
    /// classes assign these presets as their starting values instead.
    /// </summary>
    public static readonly ChartColor Default = new(0xFF, 0x00, 0x55, 0x7C);
    public static readonly ChartColor GridLineMajor = new(0xFF, 0xD3, 0xD3, 0xD3);
    public static readonly ChartColor GridLineMinor = new(0xFF, 0xEA, 0xEA, 0xEA);
    public static readonly ChartColor AnnotationBackground = new(0xC8, 0xFF, 0xFF, 0xC8);
    public static readonly ChartColor AnnotationBorder = new(0xFF, 0xB4, 0xB4, 0x00);
}
