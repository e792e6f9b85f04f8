/*
 * Pins the defaults of a fresh AxisChartTemplate and SeriesTemplate, the default-name rules of
 * SeriesNaming, and palette cycling. It also checks a JSON round trip of a template collection
 * whose entries carry a "$type" discriminator.
 */
using System.Text.Json;
using lanvaRix.Template;
using lanvaRix.Template.Settings;

namespace lanvaRix.Engine.Tests;

public class TemplateModelTests
{
    [Fact]
    public void NewTemplate_HasDefaults_DefaultNames_AndCyclingPalettes()
    {
        var t = new AxisChartTemplate();
        Assert.Equal(SeriesChartType.Bar, t.DefaultSeriesType);
        Assert.Equal(1000, t.PreviewLimit);
        Assert.True(t.Legend.Visible);
        Assert.Equal(LegendPosition.RightTop, t.Legend.Position);
        Assert.Equal(ChartTitleAlignment.Center, t.TitleAlignment);

        // A display name of only whitespace is stored as an empty string.
        var s = new SeriesTemplate { DisplayName = "   " };
        Assert.Equal(SeriesChartType.UseChartDefault, s.ChartType);
        Assert.Equal(string.Empty, s.DisplayName);
        // With no names set, the key is a default name from the one-based position, so index 2
        // gives "Serie 3". When set, DataSeriesName wins over DisplayName.
        Assert.Equal("Serie 3", SeriesNaming.EffectiveDataKey(s, 2));
        Assert.Equal("Umsatz", SeriesNaming.EffectiveDataKey(new SeriesTemplate { DisplayName = "X", DataSeriesName = "Umsatz" }, 0));
        // Default-name detection trims input and also accepts "segment", but rejects any text
        // after the number.
        Assert.True(SeriesNaming.IsDefaultName(" segment2 "));
        Assert.False(SeriesNaming.IsDefaultName("Serie 2b"));

        // The shared palette repeats, so index 33 yields the same color as index 1.
        Assert.Equal(SeriesColorPalette.GetColor(1), SeriesColorPalette.GetColor(33));
        Assert.Equal(SeriesColorPalette.GetColor(5), t.ColorPalette.GetColor(5));
        var red = ChartColor.FromArgb(255, 255, 0, 0);
        t.ColorPalette.Colors.AddRange([new PaletteColor(), new PaletteColor { Color = red }, new PaletteColor()]);
        // After the three entries are added, index 4 must resolve to the only entry with a color
        // set.
        Assert.Equal(red, t.ColorPalette.GetColor(4));
    }

    [Fact]
    public void Template_RoundTripsThroughJson_WithTypeDiscriminator()
    {
        var coll = new ChartTemplateCollection();
        coll.Templates.Add(new RadialChartTemplate { Name = "P", ChartType = ChartTemplateType.Donut });
        coll.Templates.Add(TestData.LineTemplate());

        var json = JsonSerializer.Serialize(coll);
        // Each entry is written with a "$type" of "radial" or "axis", so deserialization restores
        // the concrete subclass rather than the base ChartTemplate.
        Assert.Contains("\"$type\":\"radial\"", json);
        Assert.Contains("\"$type\":\"axis\"", json);

        var back = JsonSerializer.Deserialize<ChartTemplateCollection>(json)!;
        var radial = Assert.IsType<RadialChartTemplate>(back.Templates[0]);
        Assert.Equal(ChartTemplateType.Donut, radial.ChartType);
        var axis = Assert.IsType<AxisChartTemplate>(back.Templates[1]);
        Assert.Equal(SeriesChartType.Line, axis.DefaultSeriesType);
        // The series color set by TestData.LineTemplate must survive the round trip.
        Assert.Equal(SeriesColorPalette.GetColor(0), axis.Series[0].Color);
    }
}
