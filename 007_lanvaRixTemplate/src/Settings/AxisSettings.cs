/*
 * Holds one axis's title, label format, scaling range and logarithmic options, plus its tick
 * settings. Min and Max are nullable so that null can mean automatic scaling, and a new instance
 * has neither set.
 */
using System.ComponentModel;

namespace lanvaRix.Template.Settings;

public class AxisSettings
{
    [Category("Allgemein")]
    [DisplayName("Titel")]
    [Description("Beschriftung der Achse")]
    public string Title { get; set; } = string.Empty;

    [Category("Allgemein")]
    [DisplayName("Format")]
    [Description("Formatstring für Achsenbeschriftungen (z.B. #,##0.00 €)")]
    public string Format { get; set; } = string.Empty;

    [Category("Skalierung")]
    [DisplayName("Minimum")]
    [Description("Untere Grenze der Achse – leer lassen für automatische Skalierung")]
    public double? Min { get; set; }

    [Category("Skalierung")]
    [DisplayName("Maximum")]
    [Description("Obere Grenze der Achse – leer lassen für automatische Skalierung")]
    public double? Max { get; set; }

    [Category("Skalierung")]
    [DisplayName("Logarithmische Skala")]
    [Description("Aktiviert logarithmische Skalierung der Achse. Minimum muss > 0 sein.")]
    public bool LogScale { get; set; } = false;

    /// <summary>
    /// This is stored whether or not LogScale is on, and no range is enforced on it.
    /// </summary>
    [Category("Skalierung")]
    [DisplayName("Logarithmische Basis")]
    [Description("Basis des Logarithmus (Standard: 10). Nur relevant wenn 'Logarithmische Skala' aktiv ist.")]
    public double LogarithmicBase { get; set; } = 10.0;

    /// <summary>
    /// Starts as a separate instance, so each axis gets its own tick settings.
    /// </summary>
    [Browsable(false)]
    public AxisTickSettings Ticks { get; set; } = new();
}
