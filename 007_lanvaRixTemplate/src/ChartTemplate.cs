/*
 * Defines the settings every chart template shares and makes the type polymorphic for
 * System.Text.Json, so a template held as ChartTemplate is written and read back as its axis or
 * radial subclass. The attributes drive a property grid: Category, DisplayName and Description
 * label the editable scalars, while nested objects and lists carry Browsable(false) to keep them
 * out of the grid. Every reference property starts initialised, so a new template has empty
 * strings, an empty series list and default palette and legend objects. Only
 * ArgumentDataSeriesName starts as null.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using lanvaRix.Template.Settings;

namespace lanvaRix.Template;

/// <summary>
/// The "$type" values are what saved JSON carries, so renaming them stops existing files from
/// loading. A new subclass must be registered here, or serializing it through the base type fails.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(AxisChartTemplate),  "axis")]
[JsonDerivedType(typeof(RadialChartTemplate), "radial")]
public abstract class ChartTemplate
{
    /// <summary>
    /// This is read-only in the grid and stored separately from the "$type" discriminator; nothing
    /// here keeps the two in step.
    /// </summary>
    [Category("Allgemein")]
    [DisplayName("Chart-Typ")]
    [Description("Art des Diagramms")]
    [ReadOnly(true)]
    public ChartTemplateType ChartType { get; set; }

    [Category("Allgemein")]
    [DisplayName("Name")]
    [Description("Anzeigename der Vorlage")]
    public string Name { get; set; } = string.Empty;

    [Category("Allgemein")]
    [DisplayName("Beschreibung")]
    [Description("Optionale Beschreibung der Vorlage")]
    public string Description { get; set; } = string.Empty;

    [Category("Daten")]
    [DisplayName("Argument-Datenserie")]
    [Description("Name der Datenserie, die die Beschriftung pro Datenpunkt liefert (X-Achse bei XY-Charts, Segmentbezeichnungen bei Pie/Donut/Funnel) – leer lassen für Zeilenindex")]
    public string? ArgumentDataSeriesName { get; set; }

    [Category("Darstellung")]
    [DisplayName("Titel")]
    [Description("Überschrift des Charts")]
    public string Title { get; set; } = string.Empty;

    [Category("Darstellung")]
    [DisplayName("Titel-Ausrichtung")]
    [Description("Horizontale Ausrichtung der Chart-Überschrift")]
    public ChartTitleAlignment TitleAlignment { get; set; } = ChartTitleAlignment.Center;

    [Category("Performance")]
    [DisplayName("Datenpunkt-Limit aktiv")]
    [Description("Aktiviert die Begrenzung der angezeigten Datenpunkte")]
    public bool PreviewLimitEnabled { get; set; } = true;

    /// <summary>
    /// This is a plain int with no bounds enforced, so zero or negative values are stored as given.
    /// </summary>
    [Category("Performance")]
    [DisplayName("Datenpunkt-Limit")]
    [Description("Maximale Anzahl anzuzeigender Datenpunkte")]
    public int PreviewLimit { get; set; } = 1000;

    [Category("Performance")]
    [DisplayName("Deduplizierung aktiv")]
    [Description("Reduziert bei > 10.000 Punkten die Datenpunktanzahl pixel-basiert. Deaktivieren um alle Originalpunkte darzustellen.")]
    public bool DeduplicationEnabled { get; set; } = true;

    [Browsable(false)]
    public ChartColorPalette ColorPalette { get; set; } = new();

    [Browsable(false)]
    public LegendSettings Legend { get; set; } = new();

    [Browsable(false)]
    public List<SeriesTemplate> Series { get; set; } = new();

    [Browsable(false)]
    public List<ChartAnnotation> Annotations { get; set; } = new();
}
