/*
 * Turns a chart template plus a data container into a DevExpress WPF chart, writes that chart to
 * PNG, and reads a rendered chart back into a template and a data container. Render empties the
 * control and then, between BeginInit and EndInit, adds the title, the diagram (XY for the four
 * axis types, SimpleDiagram2D otherwise), the palette, the legend and the series. Annotations are
 * added after EndInit. The extraction path inverts the render path through paired helpers: marker
 * models, series types, axis format wrapping and the point-count suffix on display names each have
 * a forward and a reverse mapping that must be changed together. No per-chart state is kept
 * between calls, but ExportToPng empties the control afterwards, so Render must run again before
 * the control is shown or exported a second time.
 */
using System.Collections;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Charts;
using lanvaRix.Data;
using lanvaRix.Template;
using lanvaRix.Template.Settings;

namespace lanvaRix.Engine.Renderer;

/// <summary>
/// Stateless apart from the RenderFailed event. Every public member expects the ChartControl
/// produced by CreateChartControl and throws ArgumentException for any other element.
/// </summary>
public class DevExpressChartRenderer : IChartRenderer
{
    /// <summary>
    /// Logical layout width. Export lays the chart out at this width and scales it to the requested
    /// pixel size through DPI. Series and annotation sizing fall back to it when the control has no
    /// measured or explicit width.
    /// </summary>
    private const double ReferenceWidth = 1280;
    /// <summary>
    /// Fallback height, used only when neither an actual nor an explicit height is available.
    /// Export derives its logical height from the requested aspect ratio instead.
    /// </summary>
    private const double ReferenceHeight = 800;

    /// <summary>
    /// Series name of the argument column that an extracted container stores separately
    /// from the value columns.
    /// </summary>
    private const string ExtractedArgSeriesName = "__args__";

    /// <summary>
    /// Also passed to ChartContainerFile.Create as the renderer name when a rendered chart is
    /// extracted.
    /// </summary>
    public string DisplayName => "DevExpress WPF Charts";
    /// <summary>
    /// Raised from Render's catch block after the chart has been emptied and before the exception
    /// is rethrown, so handlers see a blank control.
    /// </summary>
    public event EventHandler<Exception>? RenderFailed;

    /// <summary>
    /// AutoLayout is off from the start, and ClearChart switches it off again on every render and
    /// export.
    /// </summary>
    public FrameworkElement CreateChartControl()
    {
        return new ChartControl
        {
            AutoLayout = false
        };
    }

    /// <summary>
    /// When strictDataMatching is true, a series finds its data only through an explicitly set
    /// DataSeriesName (see ResolveSeriesKey). Otherwise SeriesNaming decides the lookup key.
    /// </summary>
    public void Render(FrameworkElement chartControl, lanvaRix.Template.ChartTemplate template, ChartDataContainer data, bool strictDataMatching = false)
    {
        // A null control also ends up here; the message then has an empty type name, because the
        // null-conditional yields null inside the interpolation.
        if (chartControl is not ChartControl chart)
            throw new ArgumentException($"Expected {nameof(ChartControl)}, got {chartControl?.GetType().Name}.", nameof(chartControl));

        try
        {
            // BeginInit batches all property changes into one update. EndInit sits in a finally
            // block so the control never stays in init mode when a builder throws.
            chart.BeginInit();
            try
            {
                // Removes the titles, series, legends, annotations and diagram of any previous
                // render so repeated calls do not accumulate elements.
                ClearChart(chart);

                if (!string.IsNullOrWhiteSpace(template.Title))
                {
                    // Two separate alignments are needed: HorizontalAlignment places the title
                    // block in the chart, while TextAlignment aligns the wrapped lines inside it.
                    // Any value other than Left or Right centres the title.
                    var titleHAlign = template.TitleAlignment switch
                    {
                        ChartTitleAlignment.Left => HorizontalAlignment.Left,
                        ChartTitleAlignment.Right => HorizontalAlignment.Right,
                        _ => HorizontalAlignment.Center
                    };
                    var textAlign = template.TitleAlignment switch
                    {
                        ChartTitleAlignment.Left => TextAlignment.Left,
                        ChartTitleAlignment.Right => TextAlignment.Right,
                        _ => TextAlignment.Center
                    };

                    // The title gets its own content template so that long titles wrap. The empty
                    // Binding binds TextBlock.Text to the DataContext, which is the Title's
                    // Content string.
                    var dataTemplate = new DataTemplate
                    {
                        VisualTree = new FrameworkElementFactory(typeof(TextBlock))
                    };
                    dataTemplate.VisualTree!.SetValue(TextBlock.TextAlignmentProperty, textAlign);
                    dataTemplate.VisualTree!.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
                    dataTemplate.VisualTree!.SetValue(FrameworkElement.HorizontalAlignmentProperty, titleHAlign);
                    dataTemplate.VisualTree!.SetBinding(TextBlock.TextProperty, new Binding());
                    // Sealing makes the template read-only before the title uses it.
                    dataTemplate.Seal();

                    // Extraction reads Titles[0] back and only accepts a Content that is a string,
                    // which is what is stored here.
                    chart.Titles.Add(new Title
                    {
                        Content = template.Title,
                        HorizontalAlignment = titleHAlign,
                        ContentTemplate = dataTemplate
                    });
                }

                // The diagram is assigned before BuildSeries runs, because BuildSeries adds
                // secondary axes and series to this same instance.
                var diagram = BuildDiagram(template);
                chart.Diagram = diagram;

                // Only pie, donut, funnel and nested-donut charts use a palette. XY series get one
                // explicit brush per series in BuildSeries instead.
                if (diagram is SimpleDiagram2D)
                    chart.Palette = BuildEffectivePalette(template);

                BuildLegend(chart, template);
                BuildSeries(chart, diagram, template, data, strictDataMatching);
            }
            finally
            {
                chart.EndInit();
            }
            // Runs outside the init block and after the diagram is in place. Annotations dock to
            // the diagram or its default pane, and relative ones wait for the next LayoutUpdated.
            BuildAnnotations(chart, template, chart.Diagram);
        }
        catch (Exception ex)
        {
            // A failed render leaves an empty chart rather than a partly built one. The bare throw
            // preserves the original stack trace for the caller.
            ClearChart(chart);
            RenderFailed?.Invoke(this, ex);
            throw;
        }
    }

    /// <summary>
    /// Lays the chart out at ReferenceWidth and renders it with a DPI that stretches the layout to
    /// the requested size. Example: width 2560, height 1600 gives a logical height of
    /// 1280·1600/2560 = 800 and a DPI of 2560/1280·96 = 192, so fonts and strokes come out twice as
    /// large in pixels.
    /// </summary>
    public void ExportToPng(FrameworkElement chartControl, string filePath, int width, int height)
    {
        if (chartControl is not ChartControl chart)
            throw new ArgumentException($"Expected {nameof(ChartControl)}, got {chartControl?.GetType().Name}.", nameof(chartControl));

        // Null, empty or whitespace paths throw before the control is touched. The finally block
        // below does not run for this check.
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

        try
        {
            double logicalW = ReferenceWidth;
            // The computation is done in double because ReferenceWidth is a double, so the aspect
            // ratio is not truncated by integer division.
            double logicalH = ReferenceWidth * height / width;

            // Width and Height stay at these logical values after export; only the content is
            // cleared afterwards.
            chart.Width = logicalW;
            chart.Height = logicalH;
            // Measure, Arrange and UpdateLayout give the control a real size even when it is not
            // in a visible window; RenderTargetBitmap draws whatever layout is current.
            chart.Measure(new Size(logicalW, logicalH));
            chart.Arrange(new Rect(0, 0, logicalW, logicalH));
            chart.UpdateLayout();

            // Scale reference-pixel fonts/strokes up to the requested pixel dimensions.
            double dpi = (double)width / logicalW * 96;
            // The bitmap size is the requested pixel size. The DPI makes the 1280-wide logical
            // layout fill it exactly.
            var bmp = new RenderTargetBitmap(width, height, dpi, dpi, System.Windows.Media.PixelFormats.Pbgra32);
            bmp.Render(chart);

            var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));
            // File.Create overwrites an existing file. The using declaration closes the stream
            // after Save returns.
            using var stream = File.Create(filePath);
            encoder.Save(stream);
        }
        finally
        {
            // The chart is emptied whether the export succeeded or threw, so the caller must
            // render again to show it.
            ClearChart(chart);
        }
    }

    #region Rendering

    /// <summary>
    /// Series are cleared through the current diagram before the diagram reference is dropped. The
    /// null-conditional covers a chart that has never been rendered.
    /// </summary>
    private static void ClearChart(ChartControl chart)
    {
        chart.AutoLayout = false;
        chart.Titles.Clear();
        chart.Diagram?.Series.Clear();
        chart.Legends.Clear();
        chart.Annotations.Clear();
        chart.Diagram = null;
    }

    /// <summary>
    /// The four axis template types get an XYDiagram2D, and the two horizontal ones are rotated.
    /// Every other template type, including all radial ones, gets a SimpleDiagram2D with no axes.
    /// </summary>
    private static Diagram BuildDiagram(lanvaRix.Template.ChartTemplate template)
    {
        switch (template.ChartType)
        {
            case ChartTemplateType.Axis:
            case ChartTemplateType.FullStackedAxis:
            case ChartTemplateType.HorizontalAxis:
            case ChartTemplateType.HorizontalFullStackedAxis:
                {
                    // An explicit DefaultPane gives BuildAnnotations a pane to dock plot-panel
                    // annotations to.
                    var diagram = new XYDiagram2D
                    {
                        DefaultPane = new Pane(),
                        Rotated = template.ChartType is ChartTemplateType.HorizontalAxis or ChartTemplateType.HorizontalFullStackedAxis
                    };
                    // Templates without IHasAxes keep the DevExpress default axes.
                    if (template is IHasAxes hasAxes)
                    {
                        diagram.AxisX = BuildAxisX(hasAxes.XAxis);
                        diagram.AxisY = BuildAxisY(hasAxes.YAxis);
                    }
                    return diagram;
                }
            default:
                return new SimpleDiagram2D();
        }
    }

    /// <summary>
    /// Builds the argument axis from settings. Unlike the Y axes, it always gets a new label
    /// carrying overlap handling, even when no format is set.
    /// </summary>
    private static AxisX2D BuildAxisX(AxisSettings s)
    {
        var axis = new AxisX2D();

        if (!string.IsNullOrWhiteSpace(s.Title))
            axis.Title = new AxisTitle { Content = s.Title };

        var label = new AxisLabel();

        if (!string.IsNullOrWhiteSpace(s.Format))
        {
            // For example, the format N2 becomes {V:N2}, while a format that already contains a
            // brace is used verbatim.
            label.TextPattern = WrapAxisFormat(s.Format);

            // Crosshair tooltip uses a different pattern placeholder: {A} for argument value.
            string crosshairPattern = s.Format.Contains('{') ? s.Format : "{A:" + s.Format + "}";
            // Crosshair labels show the argument, so N2 becomes {A:N2} here rather than {V:N2}.
            axis.CrosshairAxisLabelOptions = new CrosshairAxisLabelOptions { Pattern = crosshairPattern };
        }

        // When labels collide they may be rotated, staggered or hidden, keeping at least 3 units
        // between neighbours.
        Axis2D.SetResolveOverlappingOptions(label, new AxisLabelResolveOverlappingOptions
        {
            AllowRotate = true,
            AllowStagger = true,
            AllowHide = true,
            MinIndent = 3
        });
        axis.Label = label;

        ApplyTickSettings(axis, s.Ticks);

        // On the X axis a log scale and a fixed major interval exclude each other, and the log
        // scale wins. The interval is cast to int after clamping to at least 1: 2.7 becomes 2 and
        // 0.5 becomes 1.
        if (s.LogScale)
        {
            axis.Logarithmic = true;
            axis.LogarithmicBase = s.LogarithmicBase;
        }
        else if (s.Ticks.MajorInterval.HasValue)
        {
            // The grid spacing is truncated to a whole number of at least 1.
            axis.QualitativeScaleOptions = new QualitativeScaleOptions
            {
                AutoGrid = false,
                GridSpacing = (int)Math.Max(1, s.Ticks.MajorInterval.Value)
            };
        }

        // The range margins are given in percent of the axis range. Example: Min 0 with no Max
        // gives no start margin, a 10 % end margin, and an automatic upper bound.
        if (s.Min.HasValue || s.Max.HasValue)
        {
            var range = new DevExpress.Xpf.Charts.Range { SideMarginSizeUnit = SideMarginSizeUnit.AxisRangePercentage };
            // No side margin on a side with an explicit limit, 10 % otherwise.
            range.StartSideMargin = s.Min.HasValue ? 0 : 10;
            // The limits are set after the margins, and only the ones that are given; an unset
            // side stays automatic.
            range.EndSideMargin = s.Max.HasValue ? 0 : 10;
            if (s.Min.HasValue) range.MinValue = s.Min.Value;
            if (s.Max.HasValue) range.MaxValue = s.Max.Value;
            axis.WholeRange = range;
        }

        return axis;
    }

    /// <summary>Shared logic for primary and secondary Y axes.</summary>
    private static void ApplyYAxisSettings(Axis2D axis, AxisSettings s)
    {
        // Shared by the primary and secondary Y axes. Unlike BuildAxisX, the label is only
        // replaced when a format is given, and there is no overlap handling.
        if (!string.IsNullOrWhiteSpace(s.Title))
            axis.Title = new AxisTitle { Content = s.Title };

        if (!string.IsNullOrWhiteSpace(s.Format))
            axis.Label = new AxisLabel { TextPattern = WrapAxisFormat(s.Format) };

        ApplyTickSettings(axis, s.Ticks);

        // On Y axes a log scale does not exclude a fixed major interval; both may be applied.
        if (s.LogScale)
        {
            axis.Logarithmic = true;
            axis.LogarithmicBase = s.LogarithmicBase;
        }

        // Applies to any AxisY2D, which covers the secondary axes built by BuildSecondaryAxisY.
        // The spacing is used as given, without the integer clamp used on X.
        if (s.Ticks.MajorInterval.HasValue && axis is AxisY2D yAxis)
        {
            yAxis.NumericScaleOptions = new ContinuousNumericScaleOptions
            {
                AutoGrid = false,
                GridSpacing = s.Ticks.MajorInterval.Value
            };
        }

        // The same margin rule as on X: 0 % on a side with an explicit limit, 10 % on an open
        // side.
        if (s.Min.HasValue || s.Max.HasValue)
        {
            var range = new DevExpress.Xpf.Charts.Range { SideMarginSizeUnit = SideMarginSizeUnit.AxisRangePercentage };
            range.StartSideMargin = s.Min.HasValue ? 0 : 10;
            range.EndSideMargin = s.Max.HasValue ? 0 : 10;
            if (s.Min.HasValue) range.MinValue = s.Min.Value;
            if (s.Max.HasValue) range.MaxValue = s.Max.Value;
            axis.WholeRange = range;
        }
    }

    /// <summary>
    /// Primary value axis; the settings logic is shared with the secondary axes.
    /// </summary>
    private static AxisY2D BuildAxisY(AxisSettings s)
    {
        var axis = new AxisY2D();
        ApplyYAxisSettings(axis, s);
        return axis;
    }

    /// <summary>
    /// Additional value axis. BuildSeries attaches it to the diagram and links series to it by id.
    /// </summary>
    private static SecondaryAxisY2D BuildSecondaryAxisY(AxisSettings s)
    {
        var axis = new SecondaryAxisY2D();
        ApplyYAxisSettings(axis, s);
        return axis;
    }

    /// <summary>
    /// The visibility flags and minor count are always overwritten. Grid colours are set only when
    /// given, so otherwise the DevExpress theme brushes stay.
    /// </summary>
    private static void ApplyTickSettings(Axis2D axis, AxisTickSettings t)
    {
        axis.GridLinesVisible = t.ShowMajorGridLines;
        axis.GridLinesMinorVisible = t.ShowMinorGridLines;
        axis.TickmarksVisible = t.ShowMajorTicks;
        axis.TickmarksMinorVisible = t.ShowMinorTicks;
        axis.MinorCount = t.MinorTickCount;

        // Extraction reads these back only when the brush is a SolidColorBrush, which ToSolidBrush
        // always returns.
        if (t.MajorGridLineColor.HasValue)
            axis.GridLinesBrush = ToSolidBrush(t.MajorGridLineColor.Value);

        if (t.MinorGridLineColor.HasValue)
            axis.GridLinesMinorBrush = ToSolidBrush(t.MinorGridLineColor.Value);
    }

    /// <summary>
    /// Exactly one legend is added on every render, even when it is hidden, so Legends[0] exists
    /// for extraction and carries the Visible flag.
    /// </summary>
    private static void BuildLegend(ChartControl chart, lanvaRix.Template.ChartTemplate template)
    {
        var legend = new DevExpress.Xpf.Charts.Legend
        {
            Visible = template.Legend.Visible,
        };

        if (!string.IsNullOrWhiteSpace(template.Legend.Title))
            legend.Title = new LegendTitle { Content = template.Legend.Title, HorizontalAlignment = HorizontalAlignment.Center };

        switch (template.Legend.Position)
        {
            // The four outside positions also set the item orientation: horizontal above or below
            // the chart, vertical at the sides.
            case LegendPosition.TopOutside:
                legend.HorizontalPosition = HorizontalPosition.Center;
                legend.VerticalPosition = VerticalPosition.TopOutside;
                legend.Orientation = Orientation.Horizontal;
                break;
            case LegendPosition.BottomOutside:
                legend.HorizontalPosition = HorizontalPosition.Center;
                legend.VerticalPosition = VerticalPosition.BottomOutside;
                legend.Orientation = Orientation.Horizontal;
                break;
            case LegendPosition.LeftOutside:
                legend.HorizontalPosition = HorizontalPosition.LeftOutside;
                legend.VerticalPosition = VerticalPosition.Center;
                legend.Orientation = Orientation.Vertical;
                break;
            case LegendPosition.RightOutside:
                legend.HorizontalPosition = HorizontalPosition.RightOutside;
                legend.VerticalPosition = VerticalPosition.Center;
                legend.Orientation = Orientation.Vertical;
                break;
            // The inner corner positions leave the orientation at its default.
            case LegendPosition.LeftTop:
                legend.HorizontalPosition = HorizontalPosition.Left;
                legend.VerticalPosition = VerticalPosition.Top;
                break;
            case LegendPosition.LeftBottom:
                legend.HorizontalPosition = HorizontalPosition.Left;
                legend.VerticalPosition = VerticalPosition.Bottom;
                break;
            case LegendPosition.RightBottom:
                legend.HorizontalPosition = HorizontalPosition.Right;
                legend.VerticalPosition = VerticalPosition.Bottom;
                break;
            // RightTop, and any value not listed, docks at the top right. ExtractLegendSettings
            // maps unknown pairs back to RightTop the same way.
            default:
                legend.HorizontalPosition = HorizontalPosition.Right;
                legend.VerticalPosition = VerticalPosition.Top;
                break;
        }

        chart.Legends.Add(legend);
    }

    /// <summary>
    /// Builds one DevExpress series per visible series template and binds it to the matching
    /// container column, truncated to a shared point count. Optionally the points are thinned per
    /// pixel before binding.
    /// </summary>
    private static void BuildSeries(ChartControl chart, Diagram diagram, lanvaRix.Template.ChartTemplate template, ChartDataContainer data, bool strictMatching)
    {
        // The shared x-axis data series is the one named on the template, if the container has it.
        IDataSeries? argSeries = null;
        IReadOnlyList<object?>? argValues = null;
        // With no argument name, or a name the container lacks, argValues stays null and
        // BuildPoints numbers the points 1..N.
        if (!string.IsNullOrEmpty(template.ArgumentDataSeriesName)
            && data.TryGetSeries(template.ArgumentDataSeriesName, out argSeries))
            argValues = argSeries.ValuesAsObjects;

        // No argument series, or an integer column, gives a numerical argument scale; a DateTime
        // column gives a date-time scale; any other data type gives a qualitative scale.
        ScaleType argType = argSeries?.DataType switch
        {
            null or SeriesDataType.Int32 or SeriesDataType.Int64 or SeriesDataType.UInt or SeriesDataType.ULong => ScaleType.Numerical,
            SeriesDataType.DateTime => ScaleType.DateTime,
            _ => ScaleType.Qualitative,
        };

        // Only date-time arguments on an XY diagram get slanted labels and a continuous date-time
        // scale; other argument types keep the axis as BuildAxisX left it.
        if (argType == ScaleType.DateTime && diagram is XYDiagram2D dxyDiagram && dxyDiagram.AxisX is { } axX)
        {
            if (axX.Label is { } xLabel)
                xLabel.Angle = -45;
            axX.DateTimeScaleOptions = new ContinuousDateTimeScaleOptions();

            // Crosshair header shows the tooltip argument value using the xAxis format.
            if (template is IHasAxes hasAxesForCrosshair && !string.IsNullOrWhiteSpace(hasAxesForCrosshair.XAxis.Format))
            {
                string fmt = hasAxesForCrosshair.XAxis.Format;
                string crosshairPattern = fmt.Contains('{') ? fmt : "{A:" + fmt + "}";
                // Keeps an existing CrosshairOptions object and creates one only when none is set.
                chart.CrosshairOptions ??= new CrosshairOptions();
                chart.CrosshairOptions.GroupHeaderPattern = crosshairPattern;
            }

        }

        // The point count comes from the first visible series that has data. If no visible series
        // resolves to a column, count stays 0 and every series is bound to an empty list.
        int count = 0;
        int seriesIndex = -1;

        // The point count comes from the first visible series that resolves to a data column.
        foreach (var seriesTemplate in template.Series)
        {
            // The index increases before the Hidden check, so keys and default names stay tied to
            // the series' position in the template, hidden ones included.
            seriesIndex++;
            if (seriesTemplate.Hidden) continue;

            string? key = ResolveSeriesKey(seriesTemplate, seriesIndex, strictMatching);
            if (string.IsNullOrEmpty(key)) continue;

            if (data.TryGetSeries(key, out var candidate) && candidate is not null)
            {
                count = candidate.Count;
                break;
            }
        }

        // Example: 5000 rows with a preview limit of 1000 bind 1000 points per series; with the
        // limit off, all 5000 are bound.
        count = template.PreviewLimitEnabled ? Math.Min(count, template.PreviewLimit) : count;

        // Priority order: the laid-out size, then an explicit Width (an unset Width is NaN), then
        // the reference size. These pixel sizes are only passed to the deduplicator.
        double renderWidthPx = chart.ActualWidth > 0
            ? chart.ActualWidth
            : (!double.IsNaN(chart.Width) && chart.Width > 0 ? chart.Width : ReferenceWidth);
        double renderHeightPx = chart.ActualHeight > 0
            ? chart.ActualHeight
            : (!double.IsNaN(chart.Height) && chart.Height > 0 ? chart.Height : ReferenceHeight);

        // Map each additional Y axis id to its DevExpress SecondaryAxisY2D instance.
        var secondaryAxesById = new Dictionary<string, SecondaryAxisY2D>(StringComparer.OrdinalIgnoreCase);
        // Secondary axes exist only for axis templates on an XY diagram. The id lookup ignores
        // case, and a repeated id keeps the later axis in the map while both are added to the
        // diagram.
        if (template is AxisChartTemplate axisTemplate && diagram is XYDiagram2D xyDiagram)
        {
            foreach (var extraAxis in axisTemplate.AdditionalYAxes)
            {
                // An additional axis without an id is not created at all, so no series can refer
                // to it.
                if (string.IsNullOrWhiteSpace(extraAxis.Id)) continue;
                var secondaryAxis = BuildSecondaryAxisY(extraAxis);
                xyDiagram.SecondaryAxesY.Add(secondaryAxis);
                secondaryAxesById[extraAxis.Id] = secondaryAxis;
            }
        }

        // A second pass over the same templates; this index is counted the same way as in the
        // point-count pass above.
        int seriesIdx = -1;
        foreach (var seriesTemplate in template.Series)
        {
            seriesIdx++;

            // Hidden series are skipped entirely.
            if (seriesTemplate.Hidden) continue;

            // Without a resolvable key, valSeries stays null and the series is skipped further
            // down, after its styling has been built.
            IDataSeries? valSeries = null;
            string? seriesKey = ResolveSeriesKey(seriesTemplate, seriesIdx, strictMatching);
            if (!string.IsNullOrEmpty(seriesKey))
                data.TryGetSeries(seriesKey, out valSeries);

            // An explicit per-series type wins, then the axis template's default, then
            // Bar. Radial containers ignore the result in CreateDxSeries.
            SeriesChartType seriesType = seriesTemplate.ChartType != SeriesChartType.UseChartDefault
                ? seriesTemplate.ChartType
                : template is AxisChartTemplate axisT ? axisT.DefaultSeriesType : SeriesChartType.Bar;

            // For pie-family containers the container type decides the series class and seriesType
            // is not used.
            var dxSeries = CreateDxSeries(seriesType, template.ChartType);
            if (dxSeries is null) continue;

            // An empty display name is replaced by a generated one for this position. Extraction
            // clears such default names again through SeriesNaming.IsDefaultName.
            string displayName = string.IsNullOrWhiteSpace(seriesTemplate.DisplayName)
                ? SeriesNaming.BaseName(seriesIdx)
                : seriesTemplate.DisplayName;

            dxSeries.DisplayName = displayName;
            dxSeries.ShowInLegend = seriesTemplate.ShowInLegend;
            // Either flag turns labels on; the text pattern below decides which of the two is
            // shown.
            dxSeries.LabelsVisibility = seriesTemplate.ShowPointLabels || seriesTemplate.ShowDataPointValues;
            dxSeries.ArgumentScaleType = argType;

            if (dxSeries.LabelsVisibility)
            {
                // Pie-family labels show the category, plus the value and share when values are
                // requested. Example: argument Q1, value 12.5 and a 25 % share give Q1, a line
                // break, then 12.50 (25.00%).
                bool isPresetWithCategories = template.ChartType is ChartTemplateType.Pie
                    or ChartTemplateType.Donut
                    or ChartTemplateType.Funnel
                    or ChartTemplateType.NestedDonut;

                // Extraction recognises only the exact patterns {A} and {V}, so the pie-family
                // pattern with values reads back as neither flag.
                dxSeries.Label = new SeriesLabel
                {
                    TextPattern = isPresetWithCategories
                        ? (seriesTemplate.ShowDataPointValues ? "{A}\n{V:F2} ({VP:P2})" : "{A}")
                        : (seriesTemplate.ShowDataPointValues ? "{V}" : "{A}"),
                    ResolveOverlappingMode = isPresetWithCategories ? ResolveOverlappingMode.Default : ResolveOverlappingMode.HideOverlapped
                };
            }

            // Only XY series take an explicit brush and a value axis; radial series are coloured
            // by the chart palette.
            if (dxSeries is XYSeries2D xySeries)
            {
                xySeries.Brush = ToSolidBrush(seriesTemplate.Color);
                // An unknown YAxisId leaves the series on the primary Y axis.
                if (!string.IsNullOrEmpty(seriesTemplate.YAxisId) &&
                    secondaryAxesById.TryGetValue(seriesTemplate.YAxisId, out var secondaryY))
                    xySeries.AxisY = secondaryY;
            }

            // Markers are configured only for point and scatter-line series. The Default kind
            // gives a null model, which keeps the DevExpress default shape while the size is still
            // applied.
            if (seriesType is SeriesChartType.Point or SeriesChartType.ScatterLine
                && dxSeries is ISupportMarker2D marked)
            {
                var model = CreateMarkerModel(seriesTemplate.MarkerKind);
                if (model is not null) marked.MarkerModel = model;
                marked.MarkerSize = seriesTemplate.MarkerSize;
            }

            // A line width of 0 or less keeps the default line style.
            if (dxSeries is LineSeries2D lineSeries && seriesTemplate.LineWidth > 0)
                lineSeries.LineStyle = new LineStyle(seriesTemplate.LineWidth);

            // A series without data is never added to the diagram, so it does not appear in the
            // legend either.
            if (valSeries is null) continue;

            var rawPoints = BuildPoints(argValues, valSeries.ValuesAsObjects, count);

            List<ChartDataPoint> points;
            // Deduplication uses the Y axis this series is drawn along: the additional axis whose
            // Id matches exactly, otherwise the primary Y axis.
            if (template.DeduplicationEnabled)
            {
                // Pick the axis that this series is drawn along.
                AxisSettings? effectiveYAxis = (template as IHasAxes)?.YAxis;
                if (!string.IsNullOrEmpty(seriesTemplate.YAxisId) && template is AxisChartTemplate axisTpl)
                {
                    effectiveYAxis = axisTpl.AdditionalYAxes
                        .FirstOrDefault(a => a.Id == seriesTemplate.YAxisId) ?? effectiveYAxis;
                }

                // Translate the axis to the space the pixels are actually drawn in, otherwise
                // the tolerance refers to decades instead of pixels on a logarithmic scale.
                points = PixelDeduplicator.Deduplicate(rawPoints, renderWidthPx, renderHeightPx,
                    GetTransform(effectiveYAxis),
                    GetTransform((template as IHasAxes)?.XAxis));
            }
            else
            {
                points = rawPoints;
            }

            // The list of ChartDataPoint becomes the data source itself, which lets ReadDataPoints
            // read it back without reflection.
            dxSeries.DataSource = points;
            dxSeries.ArgumentDataMember = nameof(ChartDataPoint.Arg);
            dxSeries.ValueDataMember = nameof(ChartDataPoint.Val);

            // Example: Sales with 240 bound points is shown as Sales [#: 240].
            // StripPointCountSuffix removes exactly this form on extraction.
            if (seriesTemplate.ShowPointCount)
                // Reflects the effective point count (post-deduplication if enabled)
                dxSeries.DisplayName = $"{displayName} [#: {points.Count}]";

            // The series is added last, after its data source and display name are final.
            diagram.Series.Add(dxSeries);
        }
    }

    /// <summary>
    /// Inverse of ReverseMarkerKind. The Default kind and any kind not listed return null, which
    /// callers treat as keeping the current model.
    /// </summary>
    private static DevExpress.Xpf.Charts.Marker2DModel? CreateMarkerModel(SeriesMarkerKind kind) => kind switch
    {
        SeriesMarkerKind.Circle => new CircleMarker2DModel(),
        SeriesMarkerKind.Square => new SquareMarker2DModel(),
        SeriesMarkerKind.Diamond => new DiamondMarker2DModel(),
        SeriesMarkerKind.Triangle => new TriangleMarker2DModel(),
        SeriesMarkerKind.InvertedTriangle => new InvertedTriangleMarker2DModel(),
        SeriesMarkerKind.Star => new StarMarker2DModel(),
        SeriesMarkerKind.Cross => new CrossMarker2DModel(),
        SeriesMarkerKind.Plus => new PlusMarker2DModel(),
        SeriesMarkerKind.Ring => new RingMarker2DModel(),
        SeriesMarkerKind.Pentagon => new PentagonMarker2DModel(),
        SeriesMarkerKind.Polygon => new PolygonMarker2DModel(),
        _ => null,
    };

    /// <summary>
    /// Inverse of CreateMarkerModel. A null or unlisted model reads back as Default.
    /// </summary>
    private static SeriesMarkerKind ReverseMarkerKind(DevExpress.Xpf.Charts.Marker2DModel? model) => model switch
    {
        CircleMarker2DModel => SeriesMarkerKind.Circle,
        SquareMarker2DModel => SeriesMarkerKind.Square,
        DiamondMarker2DModel => SeriesMarkerKind.Diamond,
        TriangleMarker2DModel => SeriesMarkerKind.Triangle,
        InvertedTriangleMarker2DModel => SeriesMarkerKind.InvertedTriangle,
        StarMarker2DModel => SeriesMarkerKind.Star,
        CrossMarker2DModel => SeriesMarkerKind.Cross,
        PlusMarker2DModel => SeriesMarkerKind.Plus,
        RingMarker2DModel => SeriesMarkerKind.Ring,
        PentagonMarker2DModel => SeriesMarkerKind.Pentagon,
        PolygonMarker2DModel => SeriesMarkerKind.Polygon,
        _ => SeriesMarkerKind.Default,
    };

    /// <summary>
    /// The container type is checked first: pie-family charts get their own series class whatever
    /// the per-series type says. All other containers map the series type to an XY series class.
    /// </summary>
    private static Series? CreateDxSeries(SeriesChartType type, ChartTemplateType containerType)
    {
        switch (containerType)
        {
            // A plain pie differs from the donut below only in a hole radius of 0.
            // DetectTemplateType relies on exactly this to tell Pie from Donut.
            case ChartTemplateType.Pie:
                var pieSeries = new PieSeries2D();
                pieSeries.HoleRadiusPercent = 0;
                pieSeries.LegendTextPattern = "{A}: {V:F2}";
                pieSeries.Model = new SimplePie2DModel();
                return pieSeries;
            // The donut keeps the DevExpress default hole radius.
            case ChartTemplateType.Donut:
                var doughnutSeries = new PieSeries2D();
                doughnutSeries.LegendTextPattern = "{A}: {V:F2}";
                doughnutSeries.Model = new SimplePie2DModel();
                return doughnutSeries;
            case ChartTemplateType.Funnel:
                var funnelSeries = new FunnelSeries2D();
                funnelSeries.LegendTextPattern = "{A}: {V:F2}";
                return funnelSeries;
            case ChartTemplateType.NestedDonut:
                var nestedSeries = new NestedDonutSeries2D();
                nestedSeries.LegendTextPattern = "{A}: {V:F2}";
                nestedSeries.Model = new SimplePie2DModel();
                return nestedSeries;
            default:
                break;
        }

        // UseChartDefault and any type not listed fall back to side-by-side bars, matching the Bar
        // fallback in ReverseSeriesType.
        return type switch
        {
            SeriesChartType.Bar => new BarSideBySideSeries2D { Model = new BorderlessGradientBar2DModel() },
            SeriesChartType.StackedBar => new BarSideBySideStackedSeries2D { Model = new BorderlessGradientBar2DModel() },
            SeriesChartType.FullStackedBar => new BarSideBySideFullStackedSeries2D { Model = new BorderlessGradientBar2DModel() },
            SeriesChartType.Waterfall => new WaterfallSeries2D(),
            SeriesChartType.Line => new LineSeries2D { ShowIsolatedPoints = true },
            SeriesChartType.Spline => new SplineSeries2D(),
            SeriesChartType.StepLine => new LineStepSeries2D(),
            SeriesChartType.ScatterLine => new LineScatterSeries2D { MarkerVisible = true },
            SeriesChartType.StackedLine => new LineStackedSeries2D(),
            SeriesChartType.FullStackedLine => new LineFullStackedSeries2D(),
            SeriesChartType.Area => new AreaSeries2D(),
            SeriesChartType.SplineArea => new SplineAreaSeries2D(),
            SeriesChartType.StepArea => new AreaStepSeries2D(),
            SeriesChartType.StackedArea => new AreaStackedSeries2D(),
            SeriesChartType.StackedSplineArea => new SplineAreaStackedSeries2D(),
            SeriesChartType.StackedStepArea => new AreaStepStackedSeries2D(),
            SeriesChartType.FullStackedArea => new AreaFullStackedSeries2D(),
            SeriesChartType.FullStackedSplineArea => new SplineAreaFullStackedSeries2D(),
            SeriesChartType.FullStackedStepArea => new AreaStepFullStackedSeries2D(),
            SeriesChartType.Point => new PointSeries2D(),
            _ => new BarSideBySideSeries2D { Model = new BorderlessGradientBar2DModel() },
        };
    }

    /// <summary>
    /// Pairs arguments and values by index for at most count points. When argValues is missing or
    /// shorter, position i gets the argument i+1: with count 3 and two arguments, the third point's
    /// argument is 3.
    /// </summary>
    private static List<ChartDataPoint> BuildPoints(IReadOnlyList<object?>? argValues, IReadOnlyList<object?> valValues, int count)
    {
        var points = new List<ChartDataPoint>(count);
        // Stops at the shorter of count and the value column, so a short column simply yields
        // fewer points.
        for (int i = 0; i < count && i < valValues.Count; i++)
        {
            // The generated fallback arguments are boxed ints, which is the exact pattern
            // ExtractArgSeries treats as trivial numbering.
            var arg = argValues is not null && i < argValues.Count ? argValues[i] : i + 1;
            // A null argument drops the whole point. Later points keep their own index, so
            // arguments and values stay aligned.
            if (arg is null) continue;

            double val = valValues[i] switch
            {
                double d => d,
                float f => f,
                decimal m => (double)m,
                int n => n,
                long l => l,
                IConvertible c => Convert.ToDouble(c),
                _ => double.NaN
            };

            points.Add(new ChartDataPoint { Arg = arg, Val = val });
        }
        return points;
    }

    /// <summary>
    /// Inverse of UnwrapAxisFormat. A raw format such as 0.0 becomes {V:0.0}, and a pattern that
    /// already contains a brace is kept as it is.
    /// </summary>
    private static string? WrapAxisFormat(string raw)
        => raw.Contains('{') ? raw : "{V:" + raw + "}";

    /// <summary>
    /// Series color palette used for rendering. Honours the template's color palette;
    /// falls back to <see cref="SeriesColorPalette"/> when none is set.
    /// </summary>
    private static CustomPalette BuildEffectivePalette(lanvaRix.Template.ChartTemplate template)
    {
        var palette = new CustomPalette();

        // Template colours replace the default palette entirely; they are never mixed with it.
        if (template.ColorPalette.Colors.Count > 0)
        {
            foreach (var c in template.ColorPalette.Colors)
                palette.Colors.Add(System.Windows.Media.Color.FromArgb(c.Color.A, c.Color.R, c.Color.G, c.Color.B));
        }
        else
        {
            foreach (var c in SeriesColorPalette.Colors)
                palette.Colors.Add(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
        }

        return palette;
    }

    /// <summary>
    /// In strict mode an empty DataSeriesName gives null, which makes BuildSeries skip the series.
    /// Otherwise the key comes from SeriesNaming and may depend on the series position.
    /// </summary>
    private static string? ResolveSeriesKey(SeriesTemplate seriesTemplate, int index, bool strictMatching)
    {
        if (strictMatching)
            return string.IsNullOrEmpty(seriesTemplate.DataSeriesName) ? null : seriesTemplate.DataSeriesName;
        return SeriesNaming.EffectiveDataKey(seriesTemplate, index);
    }

    private static void BuildAnnotations(ChartControl chart, lanvaRix.Template.ChartTemplate template, Diagram? diagram)
    {
        // Only XY diagrams have a pane. On simple diagrams this is null, so plot-panel annotations
        // get no dock target.
        var diagramPane = (diagram as XYDiagram2D)?.DefaultPane;

        // Relatively positioned annotations need the final pixel size of their frame; they are
        // collected here and resolved once the control has been laid out.
        List<(Annotation Ann, AnnotationPosition Pos, FrameworkElement? Frame)>? deferred = null;

        // Each template annotation becomes a DevExpress annotation whose visible frame is an inner
        // Border holding a TextBlock. TryExtractAnnotation depends on that structure.
        foreach (var ann in template.Annotations)
        {
            // Annotations with no visible text are dropped and are not read back.
            if (string.IsNullOrWhiteSpace(ann.Text)) continue;

            bool hasBg = ann.BackgroundColor.HasValue;
            bool hasBorder = ann.BorderColor.HasValue;

            var (freePos, marginFrac) = BuildAnnotationPosition(ann.Position, diagramPane, diagram);

            // The annotation shell is fully transparent and unpadded, so all styling lives on the
            // inner Border.
            var annotation = new Annotation
            {
                AnchorPoint = new ChartAnchorPoint { X = 0, Y = 0 },
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0)
            };

            // Without colours the border is transparent with zero thickness. With a border colour
            // it is 1 pixel wide; the corner radius and padding are fixed.
            var chartBorder = new System.Windows.Controls.Border
            {
                Background = hasBg ? ToSolidBrush(ann.BackgroundColor!.Value) : Brushes.Transparent,
                BorderBrush = hasBorder ? ToSolidBrush(ann.BorderColor!.Value) : Brushes.Transparent,
                BorderThickness = new Thickness(hasBorder ? 1 : 0),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(6, 4, 6, 4)
            };
            chartBorder.Child = new System.Windows.Controls.TextBlock { Text = ann.Text };
            annotation.Content = chartBorder;

            annotation.ShapePosition = freePos;
            // The margin is assigned after the annotation joins the chart.
            chart.Annotations.Add(annotation);

            // A zero margin, used for relative positions and for absolute offsets of (0, 0), is
            // left at its default.
            if (marginFrac != default)
                annotation.Margin = marginFrac;

            // Relative offsets are fractions of the pane (for the plot panel) or of the whole
            // diagram. They are stored with their frame and turned into pixels after layout.
            if (ann.Position.Mode == AnnotationPositionMode.Custom && ann.Position.Relative)
            {
                var container = ann.Position.Anchor == AnnotationAnchor.PlotPanel
                    ? (FrameworkElement?)diagramPane
                    : diagram;
                (deferred ??= []).Add((annotation, ann.Position, container));
            }
        }

        // The layout hook is installed only when at least one relative annotation exists.
        if (deferred is not null)
            ScheduleRelativeMarginUpdate(chart, deferred);
    }

    /// <summary>
    /// Converts fractional offsets into pixel margins once, on the next LayoutUpdated. Example: X
    /// 0.25 and Y 0.1 on an 800 by 400 pane give a left margin of 200 and a top margin of 40.
    /// </summary>
    private static void ScheduleRelativeMarginUpdate(ChartControl chart,
        List<(Annotation Ann, AnnotationPosition Pos, FrameworkElement? Frame)> deferred)
    {
        // Declared first so the lambda can refer to itself and unsubscribe.
        EventHandler handler = null!;
        handler = (_, _) =>
        {
            // The handler removes itself on its first call, so later resizes do not recompute the
            // margins.
            chart.LayoutUpdated -= handler;
            double chartW = chart.ActualWidth > 0 ? chart.ActualWidth : ReferenceWidth;
            double chartH = chart.ActualHeight > 0 ? chart.ActualHeight : ReferenceHeight;
            foreach (var (ann, pos, frame) in deferred)
            {
                // A frame that is missing or not yet measured falls back to the chart size, and
                // that falls back to the reference size.
                double frameW = frame is not null && frame.ActualWidth > 0 ? frame.ActualWidth : chartW;
                double frameH = frame is not null && frame.ActualHeight > 0 ? frame.ActualHeight : chartH;
                ann.Margin = new Thickness(
                    pos.X * frameW,
                    pos.Y * frameH,
                    0, 0);
            }
        };
        chart.LayoutUpdated += handler;
    }

    /// <summary>
    /// Returns (FreePosition, Margin) for an annotation.
    ///
    /// Absolute positions anchor at the top-left corner of the dock target; pixel offsets are
    /// carried in the margin, fractional offsets are resolved once the layout is known.
    /// Presets align the annotation to an edge, corner or the center of the dock target with
    /// a fixed indent.
    /// </summary>
    private static (FreePosition freePos, Thickness marginFrac) BuildAnnotationPosition(
        AnnotationPosition pos, Pane? pane, Diagram? diagram)
    {
        // Anchor target: the pane hugs the plot area, the diagram encloses it together with
        // axis labels and legend.
        IDockTarget? dockTarget = pos.Anchor == AnnotationAnchor.PlotPanel
            ? pane
            : diagram as IDockTarget;

        // Custom positions always anchor at the top-left corner; the absolute and relative
        // variants differ only in the margin returned.
        if (pos.Mode == AnnotationPositionMode.Custom)
        {
            // Absolute margins carry no right or bottom component. TryExtractAnnotation uses the
            // zero right margin to recognise this mode.
            if (!pos.Relative)
            {
                // Absolute real pixels: anchor at top-left, margin carries the offset
                return (
                    new FreePosition { DockTarget = dockTarget, HorizontalAlignment = AnnotationHorizontalAlignment.Left, VerticalAlignment = AnnotationVerticalAlignment.Top },
                    new Thickness(pos.X, pos.Y, 0, 0)
                );
            }
            else
            {
                // Relative (fraction 0-1): anchor at top-left, resolved once the size is known
                return (
                    new FreePosition { DockTarget = dockTarget, HorizontalAlignment = AnnotationHorizontalAlignment.Left, VerticalAlignment = AnnotationVerticalAlignment.Top },
                    new Thickness(0) // updated in ScheduleRelativeMarginUpdate
                );
            }
        }

        // Preset: edge, corner or center anchor, indented by a pixel margin.
        const double indent = 8;
        // The Top preset and any unlisted value dock at the top right, matching the RightTop
        // fallback in TryExtractAnnotation.
        var (hAlign, vAlign) = pos.Preset switch
        {
            AnnotationPresetPosition.Top => (AnnotationHorizontalAlignment.Center, AnnotationVerticalAlignment.Top),
            AnnotationPresetPosition.Bottom => (AnnotationHorizontalAlignment.Center, AnnotationVerticalAlignment.Bottom),
            AnnotationPresetPosition.Left => (AnnotationHorizontalAlignment.Left, AnnotationVerticalAlignment.Center),
            AnnotationPresetPosition.Right => (AnnotationHorizontalAlignment.Right, AnnotationVerticalAlignment.Center),
            AnnotationPresetPosition.LeftTop => (AnnotationHorizontalAlignment.Left, AnnotationVerticalAlignment.Top),
            AnnotationPresetPosition.LeftBottom => (AnnotationHorizontalAlignment.Left, AnnotationVerticalAlignment.Bottom),
            AnnotationPresetPosition.RightBottom => (AnnotationHorizontalAlignment.Right, AnnotationVerticalAlignment.Bottom),
            AnnotationPresetPosition.Center => (AnnotationHorizontalAlignment.Center, AnnotationVerticalAlignment.Center),
            _ => (AnnotationHorizontalAlignment.Right, AnnotationVerticalAlignment.Top),
        };

        // A preset gets the uniform 8-pixel indent. Its right margin of 8 is what keeps
        // TryExtractAnnotation from reading it as an absolute position.
        return (
            new FreePosition
            {
                DockTarget = dockTarget,
                HorizontalAlignment = hAlign,
                VerticalAlignment = vAlign,
            },
            new Thickness(indent)
        );
    }

    /// <summary>
    /// Always returns a SolidColorBrush, which the extraction helpers require in order to read
    /// colours back.
    /// </summary>
    private static SolidColorBrush ToSolidBrush(ChartColor c)
        => new(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));

    #endregion

    #region Image extraction

    /// <summary>
    /// Reads a rendered chart back in a fixed order: type, template, data. Preview limiting is then
    /// switched off so the whole extracted data set is shown.
    /// </summary>
    public ChartContainerFile ExtractContainerFile(FrameworkElement chartControl)
    {
        if (chartControl is not ChartControl chart)
            throw new ArgumentException($"Expected {nameof(ChartControl)}, got {chartControl?.GetType().Name}.", nameof(chartControl));

        var templateType = DetectTemplateType(chart);
        var extractedTemplate = BuildExtractedTemplate(chart, templateType);
        var extractedData = BuildExtractedData(chart);

        extractedTemplate.PreviewLimitEnabled = false;
        // The limit is the container's RowCount, or 1000 when that count is 0 or less.
        extractedTemplate.PreviewLimit = extractedData.RowCount > 0 ? extractedData.RowCount : 1000;

        return ChartContainerFile.Create(extractedTemplate, extractedData, DisplayName);
    }

    private static ChartTemplateType DetectTemplateType(ChartControl chart)
    {
        if (chart.Diagram is XYDiagram2D xyDiagram)
        {
            // Only the full-stacked bar, line and area classes mark a full-stacked chart; plain
            // stacked series keep the Axis or HorizontalAxis type.
            bool hasStacked = xyDiagram.Series.Any(s =>
                s is BarSideBySideFullStackedSeries2D ||
                s is LineFullStackedSeries2D ||
                s is AreaFullStackedSeries2D);

            // Rotation is what separates the horizontal types, mirroring the Rotated flag set in
            // BuildDiagram.
            if (xyDiagram.Rotated)
                return hasStacked ? ChartTemplateType.HorizontalFullStackedAxis : ChartTemplateType.HorizontalAxis;

            return hasStacked ? ChartTemplateType.FullStackedAxis : ChartTemplateType.Axis;
        }

        if (chart.Diagram is SimpleDiagram2D)
        {
            // The first series decides the radial type, and a chart with no series reads as Pie.
            // NestedDonut is tested before PieSeries2D.
            return chart.Diagram.Series.FirstOrDefault() switch
            {
                NestedDonutSeries2D => ChartTemplateType.NestedDonut,
                PieSeries2D p when p.HoleRadiusPercent == 0 => ChartTemplateType.Pie,
                PieSeries2D => ChartTemplateType.Donut,
                FunnelSeries2D => ChartTemplateType.Funnel,
                _ => ChartTemplateType.Pie,
            };
        }

        return ChartTemplateType.Axis; // fallback if diagram is null or unknown
    }

    /// <summary>
    /// Builds an axis or radial template from the control: axes, title, legend, one SeriesTemplate
    /// per DevExpress series, the argument column name, the palette and annotations.
    /// </summary>
    private static ChartTemplate BuildExtractedTemplate(ChartControl chart, ChartTemplateType type)
    {
        XYDiagram2D? xyDiagram = null;

        ChartTemplate result;
        // Whether the chart is treated as XY comes from the detected type. It also decides whether
        // per-series types are kept and whether the palette is read.
        bool isXYDiagram = type is ChartTemplateType.Axis
            or ChartTemplateType.FullStackedAxis
            or ChartTemplateType.HorizontalAxis
            or ChartTemplateType.HorizontalFullStackedAxis;

        // Maps each secondary axis object to the id it gets below, so series bound to it can be
        // given a matching YAxisId.
        var secondaryAxisMap = new Dictionary<SecondaryAxisY2D, string>();

        if (isXYDiagram && (xyDiagram = chart.Diagram as XYDiagram2D) is not null)
        {
            var axisTemplate = new AxisChartTemplate { ChartType = type };

            // The first series defines the default series type.
            var firstSeries = xyDiagram.Series.FirstOrDefault();
            if (firstSeries is not null) axisTemplate.DefaultSeriesType = ReverseSeriesType(firstSeries);

            axisTemplate.XAxis = ExtractAxisXSettings(xyDiagram.AxisX);
            axisTemplate.YAxis = ExtractAxisYSettings(xyDiagram.AxisY);

            // Extract additional (secondary) Y axes and build the DX→Id mapping.
            int extraIndex = 2;
            // Ids follow the order of SecondaryAxesY as Y2, Y3 and so on; the ids of the template
            // that was rendered are not recovered.
            foreach (var sec in xyDiagram.SecondaryAxesY)
            {
                string secId = $"Y{extraIndex++}";
                axisTemplate.AdditionalYAxes.Add(ExtractAdditionalAxisSettings(sec, secId));
                secondaryAxisMap[sec] = secId;
            }

            result = axisTemplate;
        }
        else
        {
            result = new RadialChartTemplate { ChartType = type };
        }

        // Every extracted template gets this same fixed name.
        result.Name = "Extrahierter Chart";

        if (chart.Titles.Count > 0 && chart.Titles[0].Content is string title)
        {
            result.Title = title;
            // Stretch maps to Left, and any other alignment maps to Center.
            result.TitleAlignment = chart.Titles[0].HorizontalAlignment switch
            {
                HorizontalAlignment.Left => ChartTitleAlignment.Left,
                HorizontalAlignment.Right => ChartTitleAlignment.Right,
                HorizontalAlignment.Stretch => ChartTitleAlignment.Left,
                _ => ChartTitleAlignment.Center
            };
        }

        // Only the first legend is read. A chart without legends keeps the template's default
        // legend settings.
        if (chart.Legends.Count > 0)
            result.Legend = ExtractLegendSettings(chart.Legends[0]);

        // Each series gets the stripped display name as its DataSeriesName. For named series this
        // is the same name BuildExtractedData gives the data column, so a strict re-render finds
        // the data.
        foreach (var dxSeries in chart.Diagram?.Series ?? Enumerable.Empty<DevExpress.Xpf.Charts.Series>())
        {
            // An empty display name gives an empty DataSeriesName here, while its data column is
            // named Serie N.
            string fullName = dxSeries.DisplayName ?? string.Empty;
            string baseName = StripPointCountSuffix(fullName);

            // A shorter base name after stripping means the suffix was present, so ShowPointCount
            // is restored from it. Marker size defaults to 10 and line width to 2 when the series
            // has none.
            var seriesTemplate = new SeriesTemplate
            {
                DisplayName = SeriesNaming.IsDefaultName(baseName) ? string.Empty : baseName,
                DataSeriesName = baseName,

                // A stripped suffix means the point count was shown.
                ShowPointCount = baseName.Length < fullName.Length,
                ShowInLegend = dxSeries.ShowInLegend,
                ShowPointLabels = dxSeries.LabelsVisibility && dxSeries.Label?.TextPattern == "{A}",
                ShowDataPointValues = dxSeries.LabelsVisibility && dxSeries.Label?.TextPattern == "{V}",
                // Pie-family diagrams host a single intrinsic series type — the per-series type
                // is structurally meaningless there, so normalise to Default.
                ChartType = isXYDiagram ? ReverseSeriesType(dxSeries) : SeriesChartType.UseChartDefault,
                Color = dxSeries is XYSeries2D xy && xy.Brush is SolidColorBrush b
                    ? FromWpfColor(b.Color)
                    : ChartColor.Default,
                YAxisId = dxSeries is XYSeries2D xySeries2 && xySeries2.AxisY is SecondaryAxisY2D sy
                    && secondaryAxisMap.TryGetValue(sy, out var id) ? id : null,
                MarkerKind = dxSeries is ISupportMarker2D marked ? ReverseMarkerKind(marked.MarkerModel) : SeriesMarkerKind.Default,
                MarkerSize = dxSeries is ISupportMarker2D sm ? sm.MarkerSize : 10,
                LineWidth = dxSeries is LineSeries2D ls ? (ls.LineStyle?.Thickness ?? 2) : 2,
            };

            result.Series.Add(seriesTemplate);
        }

        // The argument column is only stored when the first series has non-trivial arguments;
        // otherwise the container generates the integer index itself.
        DevExpress.Xpf.Charts.Series? firstSource = chart.Diagram?.Series.FirstOrDefault();
        // The argument name is set only when the first series yields a non-trivial argument
        // column. This repeats the check BuildExtractedData makes, so both agree when the first
        // series has points.
        if (firstSource is not null)
        {
            var sourcePoints = ReadDataPoints(firstSource);
            if (sourcePoints is not null && ExtractArgSeries(sourcePoints) is not null)
                result.ArgumentDataSeriesName = ExtractedArgSeriesName;
        }

        // The palette is read only for radial charts, matching Render, which sets it only on
        // simple diagrams.
        if (!isXYDiagram && chart.Palette is CustomPalette customPalette)
        {
            foreach (var color in customPalette.Colors)
                result.ColorPalette.Colors.Add(new PaletteColor { Color = FromWpfColor(color) });
        }

        foreach (var ann in chart.Annotations)
        {
            // Annotations whose content is not text-bearing are skipped.
            if (TryExtractAnnotation(ann, out var extractedAnn))
                result.Annotations.Add(extractedAnn);
        }

        return result;
    }

    /// <summary>
    /// Builds a data container with one decimal column per series that has points, plus at most one
    /// shared argument column. The argument column comes from the first series with points, and all
    /// other series are assumed to share its arguments.
    /// </summary>
    private static ChartDataContainer BuildExtractedData(ChartControl chart)
    {
        var container = new ChartDataContainer();
        bool argExtracted = false;

        // The cast gives the empty collection expression a target type when the chart has no
        // diagram.
        foreach (var dxSeries in (IEnumerable<DevExpress.Xpf.Charts.Series>?)chart.Diagram?.Series ?? [])
        {
            var points = ReadDataPoints(dxSeries);
            // Series whose points cannot be read, or that have none, get no column and do not take
            // part in the argument check.
            if (points is null || points.Count == 0) continue;

            if (!argExtracted)
            {
                // The first series with points supplies the shared argument column.
                var argSeries = ExtractArgSeries(points);
                if (argSeries is not null)
                    container.AddSeries(argSeries);

                // The flag is set even when the arguments were trivial, so later series are never
                // asked for arguments.
                argExtracted = true;
            }

            // An unnamed series gets Serie followed by one more than the container's SeriesCount
            // at that moment.
            string seriesName = !string.IsNullOrEmpty(dxSeries.DisplayName)
                ? StripPointCountSuffix(dxSeries.DisplayName)
                : $"Serie {container.SeriesCount + 1}";

            var dataSeries = new DataSeries<decimal>(seriesName);
            foreach (var point in points)
            {
                // NaN and infinite values become null entries. Finite values beyond the decimal
                // range (about ±7.9e28) make the decimal cast throw OverflowException.
                if (double.IsNaN(point.Val) || double.IsInfinity(point.Val))
                    dataSeries.AddNull();
                else
                    dataSeries.Add((decimal)point.Val);
            }

            container.AddSeries(dataSeries);
        }

        return container;
    }

    /// <summary>
    /// Reads back the data points of a DevExpress series. DevExpress stores whatever the
    /// <see cref="DevExpress.Xpf.Charts.Series.DataSource"/> was assigned; for pre-built
    /// <see cref="ChartDataPoint"/> sources this is the list itself, otherwise it is a
    /// collection whose argument/value properties are fetched reflectively.
    /// Returns null when the data cannot be read back at all.
    /// </summary>
    private static List<ChartDataPoint>? ReadDataPoints(DevExpress.Xpf.Charts.Series dxSeries)
    {
        // A source built by BuildSeries is copied into a new list, so extraction does not share
        // the live DataSource.
        if (dxSeries.DataSource is IEnumerable<ChartDataPoint> points)
            return points.ToList();

        if (dxSeries.DataSource is not IEnumerable enumerable)
            return null;

        string argMember = dxSeries.ArgumentDataMember;
        string valMember = dxSeries.ValueDataMember;
        // Without a value member, there is nothing to read.
        if (string.IsNullOrEmpty(valMember)) return null;

        var result = new List<ChartDataPoint>();
        System.Reflection.PropertyInfo? argProp = null;
        System.Reflection.PropertyInfo? valProp = null;

        // Null items are skipped. The reflected properties are looked up once, from the first
        // non-null item, and reused for every later item.
        foreach (var item in enumerable)
        {
            if (item is null) continue;

            // Resolve the accessor properties from the first non-null item.
            if (valProp == null)
            {
                var type = item.GetType();
                if (!string.IsNullOrEmpty(argMember))
                    argProp = type.GetProperty(argMember, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                valProp = type.GetProperty(valMember, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                // A missing value property makes the whole series unreadable, not just the current
                // item.
                if (valProp is null) return null;
            }

            // An unset or unknown argument member gives a null argument for every point.
            object? arg = argProp?.GetValue(item);
            var valObj = valProp.GetValue(item);
            // The same conversion as BuildPoints: unknown or null values become NaN.
            double val = valObj switch
            {
                double d => d,
                float f => f,
                decimal m => (double)m,
                int i => i,
                long l => l,
                IConvertible c => Convert.ToDouble(c),
                _ => double.NaN,
            };

            result.Add(new ChartDataPoint { Arg = arg, Val = val });
        }

        return result;
    }

    /// <summary>
    /// Builds a container argument column from the points' own arguments: integer arguments
    /// become a long series, float/decimal arguments a decimal series, date/time arguments a
    /// DateTime series, anything else strings. Returns null if it is the trivial 1..N numbering.
    /// </summary>
    private static IDataSeries? ExtractArgSeries(List<ChartDataPoint> points)
    {
        // An empty list has no argument column to build.
        if (points.Count == 0) return null;

        // Skip a series whose arguments are just the generated 1..N indices.
        bool trivialIndex = true;
        // Trivial means every argument is a boxed int equal to its 1-based position. 1, 2, 3 is
        // trivial; 1, 2, 4 is not; long values 1, 2, 3 are not either, because a boxed long does
        // not match the int pattern.
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i].Arg is int n && n == i + 1) continue;
            trivialIndex = false;
            break;
        }
        if (trivialIndex) return null;

        // The first non-null argument fixes the column type for all points. Nulls and mismatched
        // values then take that type's fallback.
        object? firstArg = points.FirstOrDefault(p => p.Arg is not null)?.Arg;

        switch (firstArg)
        {
            // Non-DateTime entries in a date column become DateTime.MinValue.
            case DateTime:
                {
                    var series = new DataSeries<DateTime>(ExtractedArgSeriesName);
                    foreach (var p in points)
                        series.Add(p.Arg is DateTime d ? d : DateTime.MinValue);
                    return series;
                }
            // Int and long arguments both become long. Any other entry becomes 0.
            case int or long:
                {
                    var series = new DataSeries<long>(ExtractedArgSeriesName);
                    foreach (var p in points)
                        series.Add(p.Arg is long l ? l : p.Arg is int i ? i : 0L);
                    return series;
                }
            // Only float and decimal first arguments produce a decimal column. A double first
            // argument matches none of the cases and ends up in the string column.
            case float or decimal:
                {
                    var series = new DataSeries<decimal>(ExtractedArgSeriesName);
                    foreach (var p in points)
                        series.Add(p.Arg is decimal m ? m : p.Arg is IConvertible c ? Convert.ToDecimal(c) : 0m);
                    return series;
                }
            // The string column holds ToString of each argument, with an empty string for null.
            default:
                {
                    var series = new DataSeries<string>(ExtractedArgSeriesName);
                    foreach (var p in points)
                        series.Add(p.Arg?.ToString() ?? string.Empty);
                    return series;
                }
        }
    }

    /// <summary>
    /// Maps a DevExpress series class back to the XY series type that CreateDxSeries would create
    /// for it. Pie-family classes also read as Bar here, but BuildExtractedTemplate stores
    /// UseChartDefault for them instead.
    /// </summary>
    private static SeriesChartType ReverseSeriesType(Series series)
    {
        var t = series.GetType();
        // Exact type comparison, not "is": a derived series type is never taken for its base, and
        // the order of the checks does not matter. Unknown types fall back to Bar.
        if (t == typeof(BarSideBySideSeries2D)) return SeriesChartType.Bar;
        if (t == typeof(BarSideBySideStackedSeries2D)) return SeriesChartType.StackedBar;
        if (t == typeof(BarSideBySideFullStackedSeries2D)) return SeriesChartType.FullStackedBar;
        if (t == typeof(WaterfallSeries2D)) return SeriesChartType.Waterfall;
        if (t == typeof(LineSeries2D)) return SeriesChartType.Line;
        if (t == typeof(SplineSeries2D)) return SeriesChartType.Spline;
        if (t == typeof(LineStepSeries2D)) return SeriesChartType.StepLine;
        if (t == typeof(LineScatterSeries2D)) return SeriesChartType.ScatterLine;
        if (t == typeof(LineStackedSeries2D)) return SeriesChartType.StackedLine;
        if (t == typeof(LineFullStackedSeries2D)) return SeriesChartType.FullStackedLine;
        if (t == typeof(AreaSeries2D)) return SeriesChartType.Area;
        if (t == typeof(SplineAreaSeries2D)) return SeriesChartType.SplineArea;
        if (t == typeof(AreaStepSeries2D)) return SeriesChartType.StepArea;
        if (t == typeof(AreaStackedSeries2D)) return SeriesChartType.StackedArea;
        if (t == typeof(SplineAreaStackedSeries2D)) return SeriesChartType.StackedSplineArea;
        if (t == typeof(AreaStepStackedSeries2D)) return SeriesChartType.StackedStepArea;
        if (t == typeof(AreaFullStackedSeries2D)) return SeriesChartType.FullStackedArea;
        if (t == typeof(SplineAreaFullStackedSeries2D)) return SeriesChartType.FullStackedSplineArea;
        if (t == typeof(AreaStepFullStackedSeries2D)) return SeriesChartType.FullStackedStepArea;
        if (t == typeof(PointSeries2D)) return SeriesChartType.Point;
        return SeriesChartType.Bar;
    }

    /// <summary>
    /// Builds an <see cref="AxisSettings"/> for the primary X axis (includes Title and Format).
    /// </summary>
    private static AxisSettings ExtractAxisXSettings(AxisX2D? axis)
    {
        var s = new AxisSettings();
        // A missing axis yields default settings rather than null.
        if (axis is null) return s;

        if (axis.Title?.Content is string title) s.Title = title;
        // A missing pattern gives an empty format. A pattern not produced by WrapAxisFormat is
        // kept verbatim.
        s.Format = UnwrapAxisFormat(axis.Label?.TextPattern) ?? string.Empty;

        s.Ticks.ShowMajorGridLines = axis.GridLinesVisible;
        s.Ticks.ShowMinorGridLines = axis.GridLinesMinorVisible;
        s.Ticks.ShowMajorTicks = axis.TickmarksVisible;
        s.Ticks.ShowMinorTicks = axis.TickmarksMinorVisible;
        s.Ticks.MinorTickCount = axis.MinorCount;

        // Log scale and base are read independently of the scale options below, so a fixed
        // interval and a log scale can both be restored.
        if (axis.Logarithmic)
        {
            s.LogScale = true;
            s.LogarithmicBase = axis.LogarithmicBase;
        }

        // A fixed X interval exists only when automatic grid spacing is off; BuildAxisX writes it
        // as a whole number of at least 1.
        var qualOptions = axis.QualitativeScaleOptions;
        if (qualOptions is not null && !qualOptions.AutoGrid)
            s.Ticks.MajorInterval = qualOptions.GridSpacing;

        if (axis.GridLinesBrush is SolidColorBrush majorBrush)
            s.Ticks.MajorGridLineColor = FromWpfColor(majorBrush.Color);

        if (axis.GridLinesMinorBrush is SolidColorBrush minorBrush)
            s.Ticks.MinorGridLineColor = FromWpfColor(minorBrush.Color);

        // Only finite limits count as explicit, so an open side stays unset.
        if (axis.WholeRange?.MinValue is double minD && !double.IsInfinity(minD)) s.Min = minD;
        if (axis.WholeRange?.MaxValue is double maxD && !double.IsInfinity(maxD)) s.Max = maxD;

        return s;
    }

    /// <summary>
    /// Builds an <see cref="AxisSettings"/> for the primary Y axis (includes Title and Format).
    /// </summary>
    private static AxisSettings ExtractAxisYSettings(AxisY2D? axis)
    {
        var s = new AxisSettings();
        // A missing primary Y axis yields default settings.
        if (axis is not null)
            FillAxisYSettings(axis, s);
        return s;
    }

    /// <summary>
    /// Builds an <see cref="AdditionalAxisSettings"/> for a secondary Y axis under the given id.
    /// </summary>
    private static AdditionalAxisSettings ExtractAdditionalAxisSettings(AxisY2D axis, string id)
    {
        // The id comes from the caller's Y2, Y3 numbering, not from the original template.
        var s = new AdditionalAxisSettings { Id = id };
        FillAxisYSettings(axis, s);
        return s;
    }

    /// <summary>Shared extraction for primary and secondary Y axes.</summary>
    private static void FillAxisYSettings(AxisY2D axis, AxisSettings s)
    {
        // Mirrors ApplyYAxisSettings field by field; the two must change together.
        if (axis.Title?.Content is string title)
            s.Title = title;

        s.Format = UnwrapAxisFormat(axis.Label?.TextPattern) ?? string.Empty;

        s.Ticks.ShowMajorGridLines = axis.GridLinesVisible;
        s.Ticks.ShowMinorGridLines = axis.GridLinesMinorVisible;
        s.Ticks.ShowMajorTicks = axis.TickmarksVisible;
        s.Ticks.ShowMinorTicks = axis.TickmarksMinorVisible;
        s.Ticks.MinorTickCount = axis.MinorCount;

        if (axis.Logarithmic)
        {
            s.LogScale = true;
            s.LogarithmicBase = axis.LogarithmicBase;
        }

        // A fixed interval exists only when the numeric scale options have automatic grid spacing
        // turned off.
        if (axis.NumericScaleOptions is { AutoGrid: false } numeric)
            s.Ticks.MajorInterval = numeric.GridSpacing;

        if (axis.GridLinesBrush is SolidColorBrush majorBrush)
            s.Ticks.MajorGridLineColor = FromWpfColor(majorBrush.Color);

        if (axis.GridLinesMinorBrush is SolidColorBrush minorBrush)
            s.Ticks.MinorGridLineColor = FromWpfColor(minorBrush.Color);

        // Only finite limits are taken over as Min and Max.
        if (axis.WholeRange?.MinValue is double minD && !double.IsInfinity(minD)) s.Min = minD;
        if (axis.WholeRange?.MaxValue is double maxD && !double.IsInfinity(maxD)) s.Max = maxD;
    }

    private static LegendSettings ExtractLegendSettings(DevExpress.Xpf.Charts.Legend legend)
    {
        // Visible is read as true only when the nullable flag is exactly true; null counts as
        // hidden.
        var s = new LegendSettings
        {
            Visible = legend.Visible == true
        };

        if (legend.Title?.Content is string title)
            s.Title = title;

        // Inverse of the position switch in BuildLegend. Orientation is not read, because each
        // outside position implies one.
        s.Position = (legend.HorizontalPosition, legend.VerticalPosition) switch
        {
            (HorizontalPosition.Center, VerticalPosition.TopOutside) => LegendPosition.TopOutside,
            (HorizontalPosition.Center, VerticalPosition.BottomOutside) => LegendPosition.BottomOutside,
            (HorizontalPosition.LeftOutside, VerticalPosition.Center) => LegendPosition.LeftOutside,
            (HorizontalPosition.RightOutside, VerticalPosition.Center) => LegendPosition.RightOutside,
            (HorizontalPosition.Left, VerticalPosition.Top) => LegendPosition.LeftTop,
            (HorizontalPosition.Left, VerticalPosition.Bottom) => LegendPosition.LeftBottom,
            (HorizontalPosition.Right, VerticalPosition.Bottom) => LegendPosition.RightBottom,
            _ => LegendPosition.RightTop,
        };

        return s;
    }

    /// <summary>
    /// Accepts the Border-with-TextBlock content built by BuildAnnotations, or plain string
    /// content. Any other content, or blank text, returns false with a null result.
    /// </summary>
    private static bool TryExtractAnnotation(Annotation ann, out ChartAnnotation? result)
    {
        result = null;
        string? text = null;

        if (ann.Content is System.Windows.Controls.Border border &&
            border.Child is System.Windows.Controls.TextBlock tb)
        {
            text = tb.Text;
        }
        else if (ann.Content is string str)
        {
            text = str;
        }

        if (string.IsNullOrWhiteSpace(text)) return false;

        var extAnn = new ChartAnnotation
        {
            Text = text
        };

        // Colours are read only from a Border with solid brushes. The transparent brushes Render
        // uses when no colour is set therefore come back as fully transparent colours.
        if (ann.Content is System.Windows.Controls.Border b)
        {
            if (b.Background is SolidColorBrush bg)
                extAnn.BackgroundColor = FromWpfColor(bg.Color);

            if (b.BorderBrush is SolidColorBrush bb)
                extAnn.BorderColor = FromWpfColor(bb.Color);
        }

        if (ann.ShapePosition is FreePosition freePos)
        {
            // Only a Pane dock target reads as PlotPanel; the diagram, any other target or none at
            // all reads as ChartCanvas.
            var anchor = freePos.DockTarget is Pane ? AnnotationAnchor.PlotPanel : AnnotationAnchor.ChartCanvas;

            // A top-left anchor without the preset indent is an absolute position; everything
            // else is mapped back to a preset.
            bool isAbsolute = freePos.HorizontalAlignment == AnnotationHorizontalAlignment.Left
                              && freePos.VerticalAlignment == AnnotationVerticalAlignment.Top
                              && ann.Margin.Right < 8;

            // Relative annotations were resolved to pixel margins with a zero right margin, so
            // they come back here as absolute pixel offsets. A LeftTop preset has a right margin
            // of 8 and stays a preset.
            if (isAbsolute)
            {
                // Absolute mode: margin holds the exact top-left offset
                extAnn.Position = new AnnotationPosition
                {
                    Mode = AnnotationPositionMode.Custom,
                    Anchor = anchor,
                    X = ann.Margin.Left,
                    Y = ann.Margin.Top,
                    Relative = false
                };
            }
            else
            {
                // Inverse of the preset switch in BuildAnnotationPosition. Right-top and any
                // unlisted pair read as RightTop.
                extAnn.Position = new AnnotationPosition
                {
                    Mode = AnnotationPositionMode.Preset,
                    Anchor = anchor,
                    Preset = (freePos.HorizontalAlignment, freePos.VerticalAlignment) switch
                    {
                        (AnnotationHorizontalAlignment.Center, AnnotationVerticalAlignment.Top) => AnnotationPresetPosition.Top,
                        (AnnotationHorizontalAlignment.Center, AnnotationVerticalAlignment.Center) => AnnotationPresetPosition.Center,
                        (AnnotationHorizontalAlignment.Center, AnnotationVerticalAlignment.Bottom) => AnnotationPresetPosition.Bottom,
                        (AnnotationHorizontalAlignment.Left, AnnotationVerticalAlignment.Top) => AnnotationPresetPosition.LeftTop,
                        (AnnotationHorizontalAlignment.Left, AnnotationVerticalAlignment.Center) => AnnotationPresetPosition.Left,
                        (AnnotationHorizontalAlignment.Left, AnnotationVerticalAlignment.Bottom) => AnnotationPresetPosition.LeftBottom,
                        (AnnotationHorizontalAlignment.Right, AnnotationVerticalAlignment.Center) => AnnotationPresetPosition.Right,
                        (AnnotationHorizontalAlignment.Right, AnnotationVerticalAlignment.Bottom) => AnnotationPresetPosition.RightBottom,
                        _ => AnnotationPresetPosition.RightTop,
                    }
                };
            }
        }

        // When the shape position is not a FreePosition, the annotation keeps only its text and
        // colours and a default position.
        result = extAnn;
        return true;
    }

    /// <summary>
    /// Strips the <c>"{V:...}"</c> wrapper added by <see cref="WrapAxisFormat"/>.
    /// Returns the inner format string, or null if the pattern is absent.
    /// </summary>
    private static string? UnwrapAxisFormat(string? textPattern)
    {
        // Null or empty patterns give null, which callers turn into an empty format.
        if (string.IsNullOrEmpty(textPattern)) return null;
        // Example: {V:N2} becomes N2. A pattern such as Total {V} is returned whole, which
        // WrapAxisFormat passes through again because it contains a brace.
        if (textPattern.StartsWith("{V:") && textPattern.EndsWith('}'))
            return textPattern[3..^1];
        return textPattern;
    }

    /// <summary>
    /// Returns null for linear axes and for log bases of 1 or less, so callers can leave those axes
    /// untransformed.
    /// </summary>
    internal static Func<double, double>? GetTransform(AxisSettings? axis)
    {
        if (axis?.LogScale == true && axis.LogarithmicBase > 1.0)
        {
            // Adding 1 before taking the log keeps 0 at 0, and the sign is mirrored for negative
            // values. Example with base 10: 99 maps to 2, -99 to -2, and NaN stays NaN.
            return (v) => double.IsNaN(v) ? double.NaN : Math.Sign(v) * Math.Log(Math.Abs(v) + 1.0, axis.LogarithmicBase);
        }
        return null;
    }

    /// <summary>
    /// Copies all four channels, alpha included, so transparent brushes keep their transparency.
    /// </summary>
    private static ChartColor FromWpfColor(System.Windows.Media.Color c) => new()
    {
        A = c.A,
        R = c.R,
        G = c.G,
        B = c.B
    };


    /// <summary>
    /// Matches only a trailing suffix of a space, [#:, a space, digits and ], exactly as
    /// BuildSeries appends it. Names without the suffix pass through unchanged.
    /// </summary>
    private static readonly Regex _pointCountSuffix = new(@" \[#: \d+\]$", RegexOptions.Compiled);

    /// <summary>Removes the " [#: N]" suffix so the display name is the plain series label.</summary>
    private static string StripPointCountSuffix(string name)
        => string.IsNullOrEmpty(name) ? string.Empty : _pointCountSuffix.Replace(name, string.Empty);

    #endregion
}
