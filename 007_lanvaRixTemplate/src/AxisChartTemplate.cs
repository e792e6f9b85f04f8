/*
 * Extends the shared chart template with axis-only settings: a default type that UseChartDefault
 * series take over, X and Y axes exposed through IHasAxes, extra Y axes and the setup for preview
 * X values. The nested settings are hidden from the property grid and start as new instances, so
 * none is null after construction.
 */
using System.ComponentModel;
using lanvaRix.Template.Settings;

namespace lanvaRix.Template;

public class AxisChartTemplate : ChartTemplate, IHasAxes
{
    [Category("Darstellung")]
    [DisplayName("Standard-Serientyp")]
    [Description("Darstellungstyp für neue Serien (Serien mit UseChartDefault erben diesen Typ)")]
    public SeriesChartType DefaultSeriesType { get; set; } = SeriesChartType.Bar;

    [Browsable(false)]
    public PreviewXSeriesSetup PreviewXSeries { get; set; } = new();

    [Browsable(false)]
    public AxisSettings XAxis { get; set; } = new();

    [Browsable(false)]
    public AxisSettings YAxis { get; set; } = new();

    [Browsable(false)]
    public List<AdditionalAxisSettings> AdditionalYAxes { get; set; } = new();
}
