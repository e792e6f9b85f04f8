namespace ApplicationLogic.Apps
{
    /// <summary>
    /// Stellt Werte an eine App-Seite zurueck welche als ein Wertelist-Eintrag in einem Eumnerationtyp enthalten sind.
    /// </summary>
    /// <param name="Value">Enumvariante der AppValue-Klasse.</param>
    /// <param name="DisplayValue">Bezeichnung auf der AppOberflaeche.</param>
    public sealed record AppValueListItemDto(string Value, string DisplayValue);
}
