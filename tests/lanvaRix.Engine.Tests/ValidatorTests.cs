/*
 * Checks ChartValidator.Validate on templates that must pass and on one broken template per rule.
 * Rules pairs a rule key with a fragment of its expected error message. The theory passes each key
 * to BadTemplate, which starts from TestData.LineTemplate and breaks one setting, or returns a
 * two-series pie. The result must be invalid and contain the fragment. A new rule needs both a
 * Rules row and a matching switch case.
 */
using lanvaRix.Template;
using lanvaRix.Template.Settings;

namespace lanvaRix.Engine.Tests;

public class ValidatorTests
{
    [Fact]
    public void ValidTemplates_Pass_IncludingFullStackedLineAndStepArea()
    {
        Assert.True(ChartValidator.Validate(TestData.LineTemplate()).IsValid);
        var pie = new RadialChartTemplate { ChartType = ChartTemplateType.Pie };
        pie.Series.Add(new SeriesTemplate());
        Assert.True(ChartValidator.Validate(pie).IsValid);

        // S1: the engine's full-stacked line template (FullStackedAxis + FullStackedLine).
        foreach (var type in new[] { SeriesChartType.FullStackedLine, SeriesChartType.FullStackedStepArea })
        {
            var r = ChartValidator.Validate(TestData.LineTemplate(type, ChartTemplateType.FullStackedAxis));
            // The errors are joined into the failure message, so a failing case shows which rules
            // fired.
            Assert.True(r.IsValid, string.Join("\n", r.Errors));
        }
    }

    /// <summary>
    /// Fragments are matched with Contains, so each only needs to occur in one error. Several carry
    /// the offending values, such as "(5)" for an X axis whose Min and Max are both 5.
    /// </summary>
    public static TheoryData<string, string> Rules => new()
    {
        { "noSeries", "keine Serien" },
        { "annText", "Annotation 1: Text darf nicht leer sein." },
        { "annRelative", "außerhalb des relativen Bereichs" },
        { "annAbsolute", "ist negativ" },
        { "useChartDefault", "darf nicht 'UseChartDefault' sein" },
        { "xRange", "X-Achse: Minimum (5) muss kleiner als Maximum (5) sein." },
        { "yRange", "Y-Achse: Minimum (9) muss kleiner" },
        { "fullStackedYMin", "Min/Max kann bei 100%-Diagrammen nicht verwendet werden" },
        { "fullStackedDefault", "ist kein FullStacked-Typ" },
        { "fullStackedSeries", "in einem 100%-Diagramm nicht erlaubt" },
        { "absoluteFullStacked", "FullStacked-Typen sind nur in 100%-Diagrammen" },
        { "axisIdEmpty", "Zusätzliche Y-Achse 1: Achsen-ID darf nicht leer sein." },
        { "axisIdDuplicate", "Zusätzliche Y-Achse 2: Achsen-ID \"R\" ist doppelt vergeben." },
        { "axisRange", "(ID \"r\"): Minimum" },
        { "axisUnknown", "verweist auf eine nicht vorhandene zusätzliche Y-Achse" },
        { "previewCount", "Anzahl Datenpunkte (1001)" },
        { "previewNumeric", "X-Minimum (10) muss kleiner" },
        { "previewDate", "liegt vor dem Startdatum" },
        { "radialSeries", "Pie-Diagramme dürfen nur eine Serie enthalten (vorhanden: 2)" },
        { "horizontalDefault", "ist kein Balken-Typ" },
        { "horizontalSeries", "horizontale Diagramme unterstützen nur Bar-Serien" },
    };

    [Theory]
    [MemberData(nameof(Rules))]
    public void EachRule_RefusesItsBadCase_WithItsMessage(string rule, string message)
    {
        var result = ChartValidator.Validate(BadTemplate(rule));
        Assert.False(result.IsValid);
        Assert.Contains(result.Errors, e => e.Contains(message));
    }

    private static ChartTemplate BadTemplate(string rule)
    {
        var t = TestData.LineTemplate();
        // Custom position object shared by the two annotation cases; the other cases leave it
        // unused.
        var custom = new AnnotationPosition { Mode = AnnotationPositionMode.Custom };
        switch (rule)
        {
            case "noSeries": t.Series.Clear(); break;
            case "annText": t.Annotations.Add(new ChartAnnotation()); break;
            // A relative position with X set to 1.01 must be reported as outside the relative
            // range.
            case "annRelative": custom.Relative = true; custom.X = 1.01; t.Annotations.Add(new ChartAnnotation { Text = "a", Position = custom }); break;
            // Without Relative, the position is absolute, and a negative Y is refused.
            case "annAbsolute": custom.Y = -1; t.Annotations.Add(new ChartAnnotation { Text = "a", Position = custom }); break;
            case "useChartDefault": t.DefaultSeriesType = SeriesChartType.UseChartDefault; break;
            case "xRange": t.XAxis.Min = 5; t.XAxis.Max = 5; break;
            case "yRange": t.YAxis.Min = 9; t.YAxis.Max = 1; break;
            // Even a Min of 0 is refused, because 100% charts must not use Min or Max at all.
            case "fullStackedYMin": t = TestData.LineTemplate(SeriesChartType.FullStackedBar, ChartTemplateType.FullStackedAxis); t.YAxis.Min = 0; break;
            // The template type is FullStackedAxis, but the default series type is plain Bar.
            case "fullStackedDefault": t = TestData.LineTemplate(SeriesChartType.Bar, ChartTemplateType.FullStackedAxis); break;
            case "fullStackedSeries": t = TestData.LineTemplate(SeriesChartType.FullStackedBar, ChartTemplateType.FullStackedAxis); t.Series[0].ChartType = SeriesChartType.Line; break;
            case "absoluteFullStacked": t.Series[0].ChartType = SeriesChartType.FullStackedArea; break;
            case "axisIdEmpty": t.AdditionalYAxes.Add(new AdditionalAxisSettings()); break;
            // "r" and "R" differ only in case yet count as duplicates, and the message names the
            // second axis.
            case "axisIdDuplicate": t.AdditionalYAxes.AddRange([new AdditionalAxisSettings { Id = "r" }, new AdditionalAxisSettings { Id = "R" }]); break;
            case "axisRange": t.AdditionalYAxes.Add(new AdditionalAxisSettings { Id = "r", Min = 2, Max = 1 }); break;
            // No additional axis has the id "rechts", so the series points to an unknown axis.
            case "axisUnknown": t.Series[0].YAxisId = "rechts"; break;
            // 1001 is one above the default PreviewLimit of 1000.
            case "previewCount": t.PreviewXSeries.PointCount = 1001; break;
            // Equal bounds fail; as with the axis ranges, the minimum must be strictly smaller.
            case "previewNumeric": t.PreviewXSeries.NumericMin = 10; t.PreviewXSeries.NumericMax = 10; break;
            case "previewDate":
                t.PreviewXSeries.SeriesType = PreviewXSeriesType.DateTime;
                t.PreviewXSeries.DateTimeStart = new DateTime(2024, 2, 1);
                t.PreviewXSeries.DateTimeEnd = new DateTime(2024, 1, 1);
                break;
            // Returns early with a pie holding two series, since a pie may hold only one.
            case "radialSeries":
                var pie = new RadialChartTemplate { ChartType = ChartTemplateType.Pie };
                pie.Series.AddRange([new SeriesTemplate(), new SeriesTemplate()]);
                return pie;
            // A horizontal chart keeps the Line default series type, which is not a bar type.
            case "horizontalDefault": t.ChartType = ChartTemplateType.HorizontalAxis; break;
            // The default type is Bar here, but a single Area series is refused.
            case "horizontalSeries": t = TestData.LineTemplate(SeriesChartType.Bar, ChartTemplateType.HorizontalAxis); t.Series[0].ChartType = SeriesChartType.Area; break;
        }
        return t;
    }
}
