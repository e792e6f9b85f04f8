namespace ApplicationLogic.Apps
{
    /// <summary>
    /// Stellt Werte an eine App-Seite zurueck welche als Wertelist-Eintrag in einem ApplicationSignature-Satz enthalten sind.
    /// </summary>
    /// <param name="Value">Enumvariante der AppValue-Klasse.</param>
    /// <param name="DisplayValue">Bezeichnung auf der AppOberflaeche.</param>
    public sealed record AppSignatureValueDto(string Value, string DisplayValue);
}
