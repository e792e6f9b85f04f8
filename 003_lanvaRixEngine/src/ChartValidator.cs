/*
 * Checks a chart template against content rules and collects every violation as a German message
 * in a result object, rather than stopping at the first one. Validate runs the series-count and
 * annotation checks for any template, then branches on the runtime type. Axis templates get range,
 * additional-axis, preview and series-type checks; radial templates get a one-series limit for
 * pie, donut and funnel. For axis charts, each series' effective type is resolved once and that
 * list is shared by the full-stacked, absolute and horizontal checks. The template is only read.
 */
using lanvaRix.Template;
using lanvaRix.Template.Settings;

namespace lanvaRix.Engine;

/// <summary>Ergebnis einer Chart-Validierung.</summary>
public sealed class ChartValidationResult
{
    /// <summary>
    /// True exactly when no check added a message, so a freshly created result is valid.
    /// </summary>
    public bool IsValid => _errors.Count == 0;
    public IReadOnlyList<string> Errors => _errors;
    /// <summary>
    /// Internal: code outside this assembly can read Errors but cannot add to it.
    /// </summary>
    internal void Add(string message) => _errors.Add(message);

    private readonly List<string> _errors = [];
}

/// <summary>
/// Prüft ChartTemplate-Instanzen auf fachliche Gültigkeit.
/// </summary>
public static class ChartValidator
{
    /// <summary>
    /// Throws only on a null template; every other problem becomes a message in the result.
    /// Templates that are neither axis nor radial get only the general checks.
    /// </summary>
    public static ChartValidationResult Validate(ChartTemplate template) {
        ArgumentNullException.ThrowIfNull(template);
        var result = new ChartValidationResult();

        ValidateMinimumSeries(template, result);
        ValidateAnnotations(template, result);

        if (template is AxisChartTemplate axis)
            ValidateAxisChart(axis, result);
        else if (template is RadialChartTemplate radial)
            ValidateRadialChart(radial, result);

        return result;
    }
    #region Allgemeine Regeln

    private static void ValidateMinimumSeries(ChartTemplate template, ChartValidationResult result) {
        if (template.Series.Count == 0)
            result.Add("Das Diagramm enthält keine Serien.");
    }

    private static void ValidateAnnotations(ChartTemplate template, ChartValidationResult result) {
        // Pairs each annotation with a 1-based index, e.g. the third annotation gets the prefix
        // "Annotation 3".
        var indexed = template.Annotations.Select((a, i) => (a, i:i + 1));

        foreach (var (ann, idx) in indexed) {
            var prefix = $"Annotation {idx}";

            // The text check runs for every annotation, before the position-mode filter below.
            if (string.IsNullOrWhiteSpace(ann.Text))
                result.Add($"{prefix}: Text darf nicht leer sein.");

            // Only custom positions have coordinates checked; any other mode moves on to the next
            // annotation.
            if (ann.Position.Mode != AnnotationPositionMode.Custom)
                continue;

            var pos = ann.Position;
            // Relative coordinates must lie in [0, 1] inclusive, so 1.0 passes and 1.01 fails.
            // Absolute ones only need to be non-negative; no upper bound is checked.
            if (pos.Relative) {
                if (pos.X is < 0 or > 1)
                    result.Add($"{prefix}: X-Koordinate '{pos.X:G}' liegt außerhalb des relativen Bereichs [0,0 – 1,0].");
                if (pos.Y is < 0 or > 1)
                    result.Add($"{prefix}: Y-Koordinate '{pos.Y:G}' liegt außerhalb des relativen Bereichs [0,0 – 1,0].");
            }
            else {
                if (pos.X < 0)
                    result.Add($"{prefix}: X-Koordinate '{pos.X:G}' ist negativ (außerhalb des sichtbaren Bereichs).");
                if (pos.Y < 0)
                    result.Add($"{prefix}: Y-Koordinate '{pos.Y:G}' ist negativ (außerhalb des sichtbaren Bereichs).");
            }
        }
    }


    #endregion
    #region Achsendiagramm (AxisChartTemplate)

    /// <summary>
    /// Messages appear in check order: default type, axis ranges, additional axes, preview X
    /// series, then series types.
    /// </summary>
    private static void ValidateAxisChart(AxisChartTemplate template, ChartValidationResult result) {
        // DefaultSeriesType = UseChartDefault würde in den Renderer durchfallen (Bar).
        if (template.DefaultSeriesType == SeriesChartType.UseChartDefault)
            result.Add("Der Standard-Serientyp darf nicht 'UseChartDefault' sein.");

        ValidateAxisRanges(template, result);
        ValidateAdditionalYAxes(template, result);
        ValidatePreviewXSeries(template.PreviewXSeries, result);

        // Resolved once here and passed to each series-type check below, so every check sees the
        // same type per series.
        var effective = ResolveEffectiveTypes(template);

        // Exactly one of the full-stacked or absolute checks runs, and the horizontal check may
        // run in addition. For HorizontalFullStackedAxis both rules apply, leaving FullStackedBar
        // as the only type that passes both; HorizontalAxis allows Bar and StackedBar.
        if (template.ChartType is ChartTemplateType.FullStackedAxis or ChartTemplateType.HorizontalFullStackedAxis)
            ValidateFullStackedChart(template, effective, result);
        else
            ValidateAbsoluteChart(template, effective, result);

        if (template.ChartType is ChartTemplateType.HorizontalAxis or ChartTemplateType.HorizontalFullStackedAxis)
            ValidateHorizontalBarChart(template, effective, result);
    }

    /// <summary>
    /// Axis range consistency checks for both axes.
    /// A range where Min >= Max would silently break or crash rendering.
    /// </summary>
    private static void ValidateAxisRanges(AxisChartTemplate template, ChartValidationResult result) {
        var xAxis = template.XAxis;
        var yAxis = template.YAxis;

        // Equal Min and Max also fail because of >=. A bound set on its own is never checked.
        if (xAxis.Min.HasValue && xAxis.Max.HasValue && xAxis.Min.Value >= xAxis.Max.Value)
            result.Add($"X-Achse: Minimum ({xAxis.Min.Value:G}) muss kleiner als Maximum ({xAxis.Max.Value:G}) sein.");

        if (yAxis.Min.HasValue && yAxis.Max.HasValue && yAxis.Min.Value >= yAxis.Max.Value)
            result.Add($"Y-Achse: Minimum ({yAxis.Min.Value:G}) muss kleiner als Maximum ({yAxis.Max.Value:G}) sein.");

        // FullStacked charts lock the Y axis to 0–100 internally;
        // manual Min/Max would be silently ignored by the renderer.
        if (template.ChartType is ChartTemplateType.FullStackedAxis or ChartTemplateType.HorizontalFullStackedAxis) {
            // Reports even when only one of Min or Max is set.
            if (yAxis.Min.HasValue || yAxis.Max.HasValue)
                result.Add("Y-Achse: Min/Max kann bei 100%-Diagrammen nicht verwendet werden – der Y-Bereich ist fest 0–100 %.");
        }
    }

    /// <summary>
    /// In 100%-Diagrammen müssen ALLE Serien einen FullStacked-Typ haben.
    /// </summary>
    private static void ValidateFullStackedChart(AxisChartTemplate template,
                                                  List<(SeriesTemplate series, SeriesChartType effective)> effective,
                                                  ChartValidationResult result) {
        // The default type is checked even when every series overrides it. A UseChartDefault
        // default is therefore reported both here and in ValidateAxisChart.
        if (!IsFullStacked(template.DefaultSeriesType))
            result.Add($"Standard-Serientyp '{template.DefaultSeriesType}' ist kein FullStacked-Typ – bei einem 100%-Diagramm nur FullStacked-Typen verwenden.");

        // Series left on UseChartDefault inherit DefaultSeriesType, so a wrong default is reported
        // once above and again for each such series.
        foreach (var (series, type) in effective)
            if (!IsFullStacked(type))
                result.Add($"Serie \"{Label(series)}\" hat Typ '{type}', der in einem 100%-Diagramm nicht erlaubt ist (nur FullStacked-Typen).");
    }

    /// <summary>
    /// In absoluten Achsendiagrammen sind FullStacked-Typen nicht erlaubt – sie ergeben nur in 100%-Diagrammen Sinn.
    /// </summary>
    private static void ValidateAbsoluteChart(AxisChartTemplate template,
                                               List<(SeriesTemplate series, SeriesChartType effective)> effective,
                                               ChartValidationResult result) {
        // Unlike the full-stacked check, the default type itself is not checked here, only the
        // resolved per-series types.
        foreach (var (series, type) in effective)
            if (IsFullStacked(type))
                result.Add($"Serie \"{Label(series)}\" hat FullStacked-Typ '{type}' – FullStacked-Typen sind nur in 100%-Diagrammen (FullStackedAxis) erlaubt.");
    }

    /// <summary>
    /// Checks AdditionalYAxes for empty or duplicate axis IDs and invalid ranges, and reports series
    /// whose YAxisId references no existing additional Y axis.
    /// </summary>
    private static void ValidateAdditionalYAxes(AxisChartTemplate template,
                                                 ChartValidationResult result) {
        var additional = template.AdditionalYAxes;

        // Case-insensitive, so "Right" and "right" count as duplicates, and a series referencing
        // "RIGHT" still matches.
        var knownIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var (axis, index) in additional.Select((a, i) => (a, i + 1))) {
            var prefix = $"Zusätzliche Y-Achse {index}";

            // Blank IDs are reported and skipped, so they are never registered and their range is
            // not checked.
            if (string.IsNullOrWhiteSpace(axis.Id)) {
                result.Add($"{prefix}: Achsen-ID darf nicht leer sein.");
                continue;
            }

            // HashSet.Add returns false for an ID already seen. The duplicate is reported, but its
            // range is still checked below.
            if (!knownIds.Add(axis.Id))
                result.Add($"{prefix}: Achsen-ID \"{axis.Id}\" ist doppelt vergeben.");

            if (axis.Min.HasValue && axis.Max.HasValue && axis.Min.Value >= axis.Max.Value)
                result.Add($"{prefix} (ID \"{axis.Id}\"): Minimum ({axis.Min.Value:G}) muss kleiner als Maximum ({axis.Max.Value:G}) sein.");

        }

        // Runs after every axis ID has been collected, so a series may reference an axis declared
        // at any position in the list.
        foreach (var series in template.Series) {
            var yid = series.YAxisId;

            // Only null or empty IDs are skipped. An ID made only of spaces falls through and can
            // never match, since blank axis IDs were never registered.
            if (string.IsNullOrEmpty(yid))
                continue;

            if (!knownIds.Contains(yid))
                result.Add($"Serie \"{Label(series)}\": Y-Achsen-ID \"{yid}\" verweist auf eine nicht vorhandene zusätzliche Y-Achse.");
        }
    }

    /// <summary>
    /// Validates boundary values of <see cref="PreviewXSeriesSetup"/>.
    /// </summary>
    private static void ValidatePreviewXSeries(PreviewXSeriesSetup setup, ChartValidationResult result) {
        const string prefix = "Vorschau X-Serie:";

        // Inclusive bounds: 3 and 1000 pass, 2 and 1001 fail.
        if (setup.PointCount is < 3 or > 1000)
            result.Add($"{prefix} Anzahl Datenpunkte ({setup.PointCount}) muss zwischen 3 und 1000 liegen.");

        // Bounds are compared only for the numeric series type and only when both are set; equal
        // values fail.
        if (setup.SeriesType == PreviewXSeriesType.Numerisch
            && setup.NumericMin.HasValue && setup.NumericMax.HasValue
            && setup.NumericMin.Value >= setup.NumericMax.Value)
            result.Add($"{prefix} X-Minimum ({setup.NumericMin.Value:G}) muss kleiner als X-Maximum ({setup.NumericMax.Value:G}) sein.");

        // Unlike the numeric case, equal start and end dates pass, because only End < Start is
        // reported.
        if (setup.SeriesType == PreviewXSeriesType.DateTime
            && setup.DateTimeStart.HasValue && setup.DateTimeEnd.HasValue
            && setup.DateTimeEnd.Value < setup.DateTimeStart.Value)
            result.Add($"{prefix} Enddatum ({setup.DateTimeEnd.Value:d}) liegt vor dem Startdatum ({setup.DateTimeStart.Value:d}).");
    }

    #endregion
    #region Radialdiagramm (RadialChartTemplate)

    private static void ValidateRadialChart(RadialChartTemplate template, ChartValidationResult result) {
        // Only these three radial types are limited to one series. An empty series list is already
        // reported by ValidateMinimumSeries.
        if (template.ChartType is ChartTemplateType.Pie or ChartTemplateType.Donut or ChartTemplateType.Funnel) {
            if (template.Series.Count > 1)
                result.Add($"{template.ChartType}-Diagramme dürfen nur eine Serie enthalten (vorhanden: {template.Series.Count}).");
        }
    }

    #endregion

    /// <summary>
    /// Löst pro Serie den effektiven Typ auf (Override oder Chart-Default).
    /// Kann leer sein, wenn keine Serien vorhanden sind.
    /// </summary>
    private static List<(SeriesTemplate series, SeriesChartType effective)> ResolveEffectiveTypes(AxisChartTemplate template) =>
        [.. template.Series.Select(s => (
            series: s,
            effective: s.ChartType == SeriesChartType.UseChartDefault
                ? template.DefaultSeriesType
                : s.ChartType))];

    /// <summary>
    /// In horizontalen Balkendiagrammen sind nur Bar-Serien erlaubt.
    /// </summary>
    private static void ValidateHorizontalBarChart(AxisChartTemplate template,
                                                    List<(SeriesTemplate series, SeriesChartType effective)> effective,
                                                    ChartValidationResult result) {
        // The default type must itself be a bar type, even if every series overrides it.
        if (!IsHorizontalBarType(template.DefaultSeriesType))
            result.Add($"Standard-Serientyp '{template.DefaultSeriesType}' ist kein Balken-Typ – horizontale Diagramme unterstützen nur Bar-Serien.");

        // Each series is checked with its resolved type, so a series left on UseChartDefault fails
        // whenever the default is not a bar type.
        foreach (var (series, type) in effective)
            if (!IsHorizontalBarType(type))
                result.Add($"Serie \"{Label(series)}\" hat Typ '{type}' – horizontale Diagramme unterstützen nur Bar-Serien (Bar, StackedBar, FullStackedBar).");
    }


    private static bool IsHorizontalBarType(SeriesChartType type) =>
        type is SeriesChartType.Bar or SeriesChartType.StackedBar or SeriesChartType.FullStackedBar;

    /// <summary>
    /// Exactly five types count as full-stacked; any other value, including UseChartDefault, does
    /// not.
    /// </summary>
    private static bool IsFullStacked(SeriesChartType type) =>
        type is SeriesChartType.FullStackedBar or SeriesChartType.FullStackedLine or SeriesChartType.FullStackedArea
            or SeriesChartType.FullStackedSplineArea or SeriesChartType.FullStackedStepArea;

    // Klassisch gestapelt – geteilte Y-Skala, nicht FullStacked (100%)
    private static bool IsRegularStacked(SeriesChartType type) =>
        type is SeriesChartType.StackedBar
                or SeriesChartType.StackedArea
                or SeriesChartType.StackedSplineArea;

    /// <summary>
    /// Returnt immer einen nicht-leeren Display-String für Fehlermeldungen.
    /// </summary>
    private static string Label(SeriesTemplate s) => string.IsNullOrEmpty(s.DisplayName) ? "(unbenannt)" : s.DisplayName;
}
