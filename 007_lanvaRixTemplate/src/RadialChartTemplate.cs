/*
 * Adds nothing to the base, so it differs only by its "radial" JSON discriminator.
 */
namespace lanvaRix.Template;

public class RadialChartTemplate : ChartTemplate
{
}
