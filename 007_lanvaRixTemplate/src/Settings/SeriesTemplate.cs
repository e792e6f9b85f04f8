/*
 * Holds the per-series settings: naming, visibility, the data series it binds to, a chart type
 * override, the axis assignment, color, legend and label switches, and line and marker sizes.
 * SeriesNaming.EffectiveDataKey reads DataSeriesName first, then DisplayName, then a positional
 * "Serie n" name, so both name fields affect data binding. Every series starts with
 * ChartColor.Default and the UseChartDefault type.
 */
using System.ComponentModel;

namespace lanvaRix.Template.Settings;

/// <summary>
/// Formvorlage für eine Datenserie.
/// </summary>
public class SeriesTemplate
{
    /// <summary>
    /// Never null, because the setter normalises every input.
    /// </summary>
    private string _displayName = string.Empty;

    [Category("Allgemein")]
    [DisplayName("Anzeigename")]
    [Description("Optionaler Anzeigename der Serie in Legende und Tooltip; leer = Standardname (z. B. \"Serie 1\")")]
    public string DisplayName
    {
        get => _displayName;
        // Null, empty or blank input is stored as "", so the getter never returns null. Other
        // values are kept untrimmed: "  A " stays "  A ", while "   " becomes "".
        // SeriesNaming.IsDefaultName trims before it checks a name.
        set => _displayName = string.IsNullOrWhiteSpace(value) ? string.Empty : value;
    }

    [Category("Allgemein")]
    [DisplayName("Ausgeblendet")]
    [Description("Serie komplett aus dem Chart ausblenden")]
    public bool Hidden { get; set; } = false;

    /// <summary>
    /// A non-empty value takes precedence over DisplayName when EffectiveDataKey builds the binding
    /// key. An empty string counts as unset, the same as null.
    /// </summary>
    [Category("Daten")]
    [DisplayName("Datenserienname")]
    [Description("Name der referenzierten Datenserie im ChartDataContainer – leer lassen für eigenständige Serie")]
    public string? DataSeriesName { get; set; }

    [Category("Darstellung")]
    [DisplayName("Diagrammtyp")]
    [Description("Überschreibt den Diagrammtyp für diese Serie (nur für Achsen-Charts; UseChartDefault = Typ des Diagramms übernehmen)")]
    public SeriesChartType ChartType { get; set; } = SeriesChartType.UseChartDefault;

    /// <summary>
    /// This is matched against AdditionalAxisSettings.Id; nothing here checks that an axis with
    /// that ID exists.
    /// </summary>
    [Category("Y-Achse")]
    [DisplayName("Y-Achsen-ID")]
    [Description("ID einer zusätzlichen Y-Achse aus 'Zusätzliche Y-Achsen' – leer lässt die Serie auf der Standard-Y-Achse")]
    public string? YAxisId { get; set; }

    [Category("Darstellung")]
    [DisplayName("Farbe")]
    [Description("Füll- und Linienfarbe der Serie (Alpha-Kanal für Transparenz nutzbar)")]
    public ChartColor Color { get; set; } = ChartColor.Default;

    [Category("Legende")]
    [DisplayName("In Legende anzeigen")]
    public bool ShowInLegend { get; set; } = true;

    [Category("Legende")]
    [DisplayName("Anzahl Punkte anzeigen")]
    [Description("Hängt die tatsächlich dargestellte Punktanzahl an den Seriennamen in der Legende an")]
    public bool ShowPointCount { get; set; } = false;

    [Category("Beschriftungen")]
    [DisplayName("Punktbeschriftungen")]
    [Description("Achsenbezeichnung an jedem Datenpunkt anzeigen")]
    public bool ShowPointLabels { get; set; } = false;

    [Category("Beschriftungen")]
    [DisplayName("Datenpunktwerte")]
    [Description("Numerischen Wert an jedem Datenpunkt anzeigen")]
    public bool ShowDataPointValues { get; set; } = false;

    [Category("Darstellung")]
    [DisplayName("Marker-Form")]
    [Description("Form der Datenpunkt-Marker (gilt nur für Scatter-Line- und Point-Serien)")]
    public SeriesMarkerKind MarkerKind { get; set; } = SeriesMarkerKind.Default;
    /// <summary>
    /// Both sizes are plain ints with no range enforced, so zero or negative values are stored as
    /// given.
    /// </summary>
    [Category("Darstellung")]
    [DisplayName("Linienbreite (px)")]
    [Description("Breite der Linie in Pixel. Gilt nur für Linien-Serien.")]
    public int LineWidth { get; set; } = 2;

    [Category("Darstellung")]
    [DisplayName("Markergröße (px)")]
    [Description("Größe der Datenpunkt-Marker in Pixel. Gilt nur für ScatterLine- und Point-Serien.")]
    public int MarkerSize { get; set; } = 10;
}
