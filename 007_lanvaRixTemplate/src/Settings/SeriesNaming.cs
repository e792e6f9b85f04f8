using System.Text.RegularExpressions;

namespace lanvaRix.Template.Settings;

/// <summary>
/// Zentrale Namenskonventionen für Serien.
/// </summary>
public static class SeriesNaming
{
    /// <summary>Basisbezeichnung für Standardnamen ("Serie 1", "Serie 2", …).</summary>
    public const string BaseLabel = "Serie";

    /// <summary>
    /// One-based for display: index 0 gives "Serie 1".
    /// </summary>
    public static string BaseName(int zeroBasedIndex) => $"{BaseLabel} {zeroBasedIndex + 1}";

    /// <summary>
    /// Null or blank counts as a default name. After trimming it also matches, ignoring case,
    /// "segment2" or "Ring 10"; trailing text after the digits does not match.
    /// </summary>
    public static bool IsDefaultName(string? displayName)
    {
        if (string.IsNullOrWhiteSpace(displayName)) return true;
        var probe = displayName.Trim();
        return DefaultNamePattern.IsMatch(probe);
    }

    /// <summary>
    /// Effektiver Serienname für die Datenanbindung: der referenzierte Datenserienname,
    /// ansonsten ein konfigurierter Anzeigename, ansonsten der positionsbasierte Standardname.
    /// </summary>
    public static string EffectiveDataKey(SeriesTemplate series, int zeroBasedIndex) =>
        !string.IsNullOrEmpty(series.DataSeriesName)
            ? series.DataSeriesName
            : !string.IsNullOrWhiteSpace(series.DisplayName)
                ? series.DisplayName!
                : BaseName(zeroBasedIndex);

    /// <summary>
    /// Regex.Escape keeps BaseLabel literal if it ever contains regex characters.
    /// </summary>
    private static readonly Regex DefaultNamePattern = new(
        $@"^({Regex.Escape(BaseLabel)}|segment|ring)\s*\d+$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
}
