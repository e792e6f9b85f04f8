/*
 * Wraps a list of templates; serializing it writes each entry with its "$type" discriminator.
 */
namespace lanvaRix.Template;

public class ChartTemplateCollection
{
    public List<ChartTemplate> Templates { get; set; } = new();
}
