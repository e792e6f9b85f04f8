/*
 * Configures the generated X values for test-data previews: their kind (text, numeric or date),
 * how many points there are, and optional bounds for the numeric and date kinds. The bounds are
 * nullable so that null can mean a fallback derived from PointCount.
 */
using System.ComponentModel;

namespace lanvaRix.Template.Settings;

public enum PreviewXSeriesType { Text, Numerisch, DateTime }

public class PreviewXSeriesSetup
{
    [Category("Allgemein")]
    [DisplayName("X-Serien-Typ")]
    [Description("Datentyp der X-Achsenwerte für die Testdaten-Vorschau")]
    public PreviewXSeriesType SeriesType { get; set; } = PreviewXSeriesType.Numerisch;

    /// <summary>
    /// Both fallbacks depend on this count. With the default of 10, empty numeric bounds mean 0 to
    /// 9, and empty dates mean nine days ago up to today.
    /// </summary>
    [Category("Allgemein")]
    [DisplayName("Anzahl Datenpunkte")]
    [Description("Anzahl der Testdatenpunkte in der Vorschau")]
    public int PointCount { get; set; } = 10;

    [Category("Numerisch")]
    [DisplayName("X-Minimum")]
    [Description("Untere Grenze der numerischen X-Werte; leer = 0")]
    public double? NumericMin { get; set; }

    [Category("Numerisch")]
    [DisplayName("X-Maximum")]
    [Description("Obere Grenze der numerischen X-Werte; leer = Anzahl Datenpunkte − 1")]
    public double? NumericMax { get; set; }

    [Category("Datum")]
    [DisplayName("Startdatum")]
    [Description("Startdatum der DateTime-X-Werte; leer = heute minus (Anzahl − 1) Tage")]
    public DateTime? DateTimeStart { get; set; }

    [Category("Datum")]
    [DisplayName("Enddatum")]
    [Description("Enddatum der DateTime-X-Werte; leer = heute")]
    public DateTime? DateTimeEnd { get; set; }
}
