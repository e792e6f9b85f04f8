/*
 * Adds an identifier to ordinary axis settings so that series can name this axis through their
 * YAxisId.
 */
namespace lanvaRix.Template.Settings;

using System.ComponentModel;

public class AdditionalAxisSettings : AxisSettings
{
    [Category("Allgemein")]
    [DisplayName("Achsen-ID")]
    [Description("Eindeutige ID – Datenserien werden über diese ID zugeordnet")]
    public string Id { get; set; } = string.Empty;
}
