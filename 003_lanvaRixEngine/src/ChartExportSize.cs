namespace lanvaRix.Engine;

/// <summary>
/// Defines export dimension presets.
/// </summary>
public enum ChartExportSize
{
    /// <summary>
    /// Names give width by height in pixels; Custom carries no preset size.
    /// </summary>
    Small_640x400,
    Medium_1280x800,
    Large_1920x1200,
    ExtraLarge_2560x1600,
    Custom
}
