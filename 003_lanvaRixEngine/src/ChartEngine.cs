using lanvaRix.Data;
using lanvaRix.Template;
using lanvaRix.Template.Settings;
using System.IO;
using System.Windows;

namespace lanvaRix.Engine
{
    /// <summary>
    /// Hauptklasse der Chart-Engine. Bietet Zugriff auf Template-Objekte, Daten-Objekte
    /// und die Render-Funktion. Die eigentliche Grafikengine wird ueber ein
    /// <see cref="IChartRenderer"/> angebunden.
    /// </summary>
    public class ChartEngine
    {
        /// <summary>Maximale Kantenlaenge fuer PNG-Export.</summary>
        private const int MaxExportDimension = 16384;

        // --- Template-Erstellung ---

        /// <summary>Erstellt ein neues Balkendiagramm-Template mit Standardwerten.</summary>
        public AxisChartTemplate CreateBarTemplate(string name = "Dia: Bar")
        {
            // Every factory below follows the same steps: set the type, fill the palette, then add
            // one series. The chart type and the default series type are set separately, so
            // changing one does not change the other.
            AxisChartTemplate template = new()
            {
                Name = name,
                ChartType = ChartTemplateType.Axis,
                DefaultSeriesType = SeriesChartType.Bar
            };
            // The palette is filled before the first series is added, so the template already
            // holds the standard colours when the series is created.
            ApplyDefaultPalette(template);
            // The current series count is passed as the index, so the new series takes the palette
            // colour for the next free position.
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>Erstellt ein neues Liniendiagramm-Template mit Standardwerten.</summary>
        public AxisChartTemplate CreateLineTemplate(string name = "Dia: Linie")
        {
            AxisChartTemplate template = new()
            {
                Name = name,
                ChartType = ChartTemplateType.Axis,
                DefaultSeriesType = SeriesChartType.Line
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>Erstellt ein neues Punktediagramm-Template mit Standardwerten.</summary>
        public AxisChartTemplate CreatePointTemplate(string name = "Dia: Punkt")
        {
            AxisChartTemplate template = new()
            {
                Name = name,
                ChartType = ChartTemplateType.Axis,
                DefaultSeriesType = SeriesChartType.Point
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>Erstellt ein neues Kreisdiagramm-Template mit Standardwerten.</summary>
        public RadialChartTemplate CreatePieTemplate(string name = "Dia: Pie")
        {
            RadialChartTemplate template = new()
            {
                Name = name,
                ChartType = ChartTemplateType.Pie
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>Erstellt ein neues Donutdiagramm-Template mit Standardwerten.</summary>
        public RadialChartTemplate CreateDonutTemplate(string name = "Dia: Donut")
        {
            RadialChartTemplate template = new()
            {
                Name = name,
                ChartType = ChartTemplateType.Donut
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>Erstellt ein neues Trichterdiagramm-Template mit Standardwerten.</summary>
        public RadialChartTemplate CreateFunnelTemplate(string name = "Dia: Trichter")
        {
            RadialChartTemplate template = new()
            {
                Name = name,
                ChartType = ChartTemplateType.Funnel
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>Erstellt ein neues verschachteltes Donutdiagramm-Template mit Standardwerten.</summary>
        public RadialChartTemplate CreateNestedDonutTemplate(string name = "Dia: Nested-Donut")
        {
            RadialChartTemplate template = new()
            {
                Name = name,
                ChartType = ChartTemplateType.NestedDonut
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>Erstellt ein neues 100%-gestapeltes Balkendiagramm-Template mit Standardwerten.</summary>
        public AxisChartTemplate CreateFullStackedBarTemplate(string name = "Dia: Bar 100 %")
        {
            AxisChartTemplate template = new()
            {
                Name = name,
                ChartType = ChartTemplateType.FullStackedAxis,
                DefaultSeriesType = SeriesChartType.FullStackedBar
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>Erstellt ein neues horizontales Balkendiagramm-Template mit Standardwerten.</summary>
        public AxisChartTemplate CreateHorizontalBarTemplate(string name = "Dia: Horiz. Bar")
        {
            AxisChartTemplate template = new()
            {
                Name = name,
                ChartType = ChartTemplateType.HorizontalAxis,
                DefaultSeriesType = SeriesChartType.Bar
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>Erstellt ein neues horizontales 100%-gestapeltes Balkendiagramm-Template.</summary>
        public AxisChartTemplate CreateHorizontalFullStackedBarTemplate(string name = "Dia: Horiz. Bar 100 %")
        {
            AxisChartTemplate template = new()
            {
                Name = name,
                ChartType = ChartTemplateType.HorizontalFullStackedAxis,
                DefaultSeriesType = SeriesChartType.FullStackedBar
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>Erstellt ein neues 100%-gestapeltes Liniendiagramm-Template.</summary>
        public AxisChartTemplate CreateFullStackedLineTemplate(string name = "Dia: Linie 100 %")
        {
            AxisChartTemplate template = new()
            {
                Name = name,
                ChartType = ChartTemplateType.FullStackedAxis,
                DefaultSeriesType = SeriesChartType.FullStackedLine
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>Erstellt ein neues 100%-gestapeltes Flächendiagramm-Template.</summary>
        public AxisChartTemplate CreateFullStackedAreaTemplate(string name = "Dia: Fläche 100 %")
        {
            AxisChartTemplate template = new()
            {
                Name = name,
                ChartType = ChartTemplateType.FullStackedAxis,
                DefaultSeriesType = SeriesChartType.FullStackedArea
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>Befuellt die Color-Palette eines Templates mit den Standardfarben.</summary>
        private static void ApplyDefaultPalette(ChartTemplate template)
        {
            // Colours are appended without clearing the list first. Calling this twice on the same
            // template leaves each default colour in the palette twice.
            foreach (ChartColor color in SeriesColorPalette.Colors)
            {
                template.ColorPalette.Colors.Add(new PaletteColor { Color = color });
            }
        }

        /// <summary>Erstellt ein neues Serien-Template mit der angegebenen Farbe.</summary>
        public SeriesTemplate CreateSeriesTemplate(string displayName, ChartColor? color = null)
        {
            // When no colour is given, ChartColor.Default is used, not a palette colour. The
            // index-based overloads below are the ones that take their colour from the palette.
            return new SeriesTemplate
            {
                DisplayName = displayName,
                Color = color ?? ChartColor.Default
            };
        }

        /// <summary>Erstellt ein neues Serien-Template fuer die angegebenen Reihenfolge-Position (Farbe per Palette).</summary>
        public SeriesTemplate CreateSeriesTemplate(string displayName, int seriesIndex)
        {
            // The colour comes from SeriesColorPalette.GetColor for the given position, so series
            // created with the same index get the same colour.
            return new SeriesTemplate
            {
                DisplayName = displayName,
                Color = SeriesColorPalette.GetColor(seriesIndex)
            };
        }

        /// <summary>Erstellt ein neues Serien-Template fuer die angegebenen Reihenfolge-Position ohne Name.</summary>
        public SeriesTemplate CreateSeriesTemplate(int seriesIndex)
        {
            return new SeriesTemplate
            {
                Color = SeriesColorPalette.GetColor(seriesIndex)
            };
        }

        // --- Daten-Erstellung ---

        /// <summary>Erstellt einen neuen leeren Daten-Container.</summary>
        public ChartDataContainer CreateDataContainer() => new();

        /// <summary>Erstellt eine neue Datenreihe.</summary>
        public DataSeries<T> CreateSeries<T>(string name) => new(name);

        /// <summary>Erstellt eine neue Datenreihe mit initialen Werten.</summary>
        public DataSeries<T> CreateSeries<T>(string name, IEnumerable<T> values) => new(name, values);

        // --- Rendering ---

        /// <summary>
        /// Rendert ein Chart-Template mit zugehoerigen Daten im uebergebenen WPF-Control.
        /// </summary>
        /// <param name="chartControl">WPF-Control (z.B. ChartControl), das als Ziel dient.</param>
        /// <param name="template">Chart-Template mit allen Einstellungen.</param>
        /// <param name="data">Daten-Container mit den Datenreihen.</param>
        /// <param name="renderer">Der zu verwendende Renderer.</param>
        public void Render(FrameworkElement chartControl, ChartTemplate template, ChartDataContainer data,
            IChartRenderer renderer, bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(chartControl);
            ArgumentNullException.ThrowIfNull(template);
            ArgumentNullException.ThrowIfNull(data);
            ArgumentNullException.ThrowIfNull(renderer);

            // Validation runs before the renderer is called, so an invalid template never reaches
            // the control. The renderer receives strictDataMatching unchanged and decides what to
            // do with missing data.
            ValidateTemplate(template);

            renderer.Render(chartControl, template, data, strictDataMatching);
        }

        /// <summary>
        /// Rendert ein Chart anhand einer <see cref="ChartContainerFile"/>.
        /// </summary>
        /// <param name="chartControl">WPF-Control (z.B. ChartControl), das als Ziel dient.</param>
        /// <param name="container">Der Chart-Container (geladen oder manuell erstellt).</param>
        /// <param name="renderer">Der zu verwendende Renderer.</param>
        public void Render(FrameworkElement chartControl, ChartContainerFile container,
            IChartRenderer renderer, bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(container);
            // The null check on container has to come before this line, because its Template and
            // Data are read here. Those two are then checked again by the inner overload.
            Render(chartControl, container.Template, container.Data, renderer, strictDataMatching);
        }

        /// <summary>
        /// Rendert ein Chart aus JSON-Strings fuer Template und Daten.
        /// Die JSON-Inhalte koennen z.B. aus einer Datenbank oder aus dem Clipboard stammen.
        /// </summary>
        /// <param name="chartControl">WPF-Control (z.B. ChartControl), das als Ziel dient.</param>
        /// <param name="templateJson">Template-JSON.</param>
        /// <param name="dataJson">Daten-JSON.</param>
        /// <param name="renderer">Der zu verwendende Renderer.</param>
        public void Render(FrameworkElement chartControl, string templateJson, string dataJson,
            IChartRenderer renderer, bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(renderer);
            ArgumentException.ThrowIfNullOrWhiteSpace(templateJson);
            ArgumentException.ThrowIfNullOrWhiteSpace(dataJson);

            // Both inputs are parsed before chartControl is checked. A null control is reported
            // only after parsing, by the inner Render call.
            ChartTemplate template = ChartTemplateSerializer.Deserialize(templateJson);
            ChartDataContainer data = ChartDataSerializer.Deserialize(dataJson);

            Render(chartControl, template, data, renderer, strictDataMatching);
        }

        /// <summary>
        /// Rendert ein Chart aus Template- und Daten-Streams (z.B. FileStream, NetworkStream).
        /// </summary>
        /// <param name="chartControl">WPF-Control (z.B. ChartControl), das als Ziel dient.</param>
        /// <param name="templateStream">Stream mit dem Template-JSON (UTF-8).</param>
        /// <param name="dataStream">Stream mit dem Daten-JSON (UTF-8).</param>
        /// <param name="renderer">Der zu verwendende Renderer.</param>
        public void Render(FrameworkElement chartControl, Stream templateStream, Stream dataStream,
            IChartRenderer renderer, bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(renderer);
            ArgumentNullException.ThrowIfNull(templateStream);
            ArgumentNullException.ThrowIfNull(dataStream);

            ChartTemplate template = ChartTemplateSerializer.Deserialize(templateStream);
            ChartDataContainer data = ChartDataSerializer.Deserialize(dataStream);

            Render(chartControl, template, data, renderer, strictDataMatching);
        }

        /// <summary>
        /// Rendert ein Chart mit Template und Daten aus Dateien (.cct und .json).
        /// </summary>
        /// <param name="chartControl">WPF-Control (z.B. ChartControl), das als Ziel dient.</param>
        /// <param name="templateFilePath">Pfad zur .cct-Template-Datei.</param>
        /// <param name="dataFilePath">Pfad zur .json-Daten-Datei.</param>
        /// <param name="renderer">Der zu verwendende Renderer.</param>
        public void RenderFromFiles(FrameworkElement chartControl, string templateFilePath, string dataFilePath,
            IChartRenderer renderer, bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(renderer);
            ArgumentException.ThrowIfNullOrWhiteSpace(templateFilePath);
            ArgumentException.ThrowIfNullOrWhiteSpace(dataFilePath);

            ChartTemplate template;
            // The template file is closed before the data file is opened, so at most one of the
            // two files is held open. Both are fully read before rendering starts.
            using (FileStream templateStream = File.OpenRead(templateFilePath))
            {
                template = ChartTemplateSerializer.Deserialize(templateStream);
            }

            ChartDataContainer data;
            using (FileStream dataStream = File.OpenRead(dataFilePath))
            {
                data = ChartDataSerializer.Deserialize(dataStream);
            }

            Render(chartControl, template, data, renderer, strictDataMatching);
        }

        /// <summary>
        /// Rendert ein Chart anhand einer <see cref="ChartContainerFile"/> mit automatischer
        /// Renderer-Suche aus einer Liste von Renderern.
        /// </summary>
        /// <param name="chartControl">WPF-Control (z.B. ChartControl), das als Ziel dient.</param>
        /// <param name="container">Der Chart-Container (geladen oder manuell erstellt).</param>
        /// <param name="renderers">Liste verfuegbarer Renderer.</param>
        public void Render(FrameworkElement chartControl, ChartContainerFile container,
            IEnumerable<IChartRenderer> renderers, bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentNullException.ThrowIfNull(renderers);

            // Renderer names are compared with ordinal, case-sensitive string equality, and the
            // first match wins if several renderers share a DisplayName. A container with a null
            // RendererName matches a renderer whose DisplayName is also null.
            IChartRenderer? renderer = renderers.FirstOrDefault(
                r => r.DisplayName == container.RendererName)
                ?? throw new InvalidOperationException(
                    $"Kein Renderer mit dem Namen '{container.RendererName}' gefunden.");

            Render(chartControl, container.Template, container.Data, renderer, strictDataMatching);
        }

        // --- PNG-Export ---

        /// <summary>
        /// Rendert ein Chart-Template mit zugehoerigen Daten und exportiert das Ergebnis
        /// als PNG-Grafik in die angegebene Datei.
        /// </summary>
        /// <param name="filePath">Ziel-Pfad der PNG-Datei.</param>
        /// <param name="template">Chart-Template mit allen Einstellungen.</param>
        /// <param name="data">Daten-Container mit den Datenreihen.</param>
        /// <param name="renderer">Der zu verwendende Renderer.</param>
        /// <param name="size">Exportgroesse auswaehlen.</param>
        /// <param name="customWidth">Breite (nur bei <see cref="ChartExportSize.Custom"/>).</param>
        /// <param name="customHeight">Hoehe (nur bei <see cref="ChartExportSize.Custom"/>).</param>
        /// <param name="strictDataMatching">
        /// Wenn true, wird eine <see cref="ChartDataMismatchException"/> geworfen,
        /// falls ein Chart ohne passende Daten gerendert wuerde.
        /// </param>
        public void RenderAsPng(string filePath, ChartTemplate template, ChartDataContainer data,
            IChartRenderer renderer, ChartExportSize size = ChartExportSize.Medium_1280x800,
            int? customWidth = null, int? customHeight = null, bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(renderer);
            ArgumentNullException.ThrowIfNull(template);
            ArgumentNullException.ThrowIfNull(data);

            (int width, int height) = ResolveExportSize(size, customWidth, customHeight);
            // The size is resolved before anything is rendered, so an invalid size throws before
            // the file path is checked. In the JSON, stream and file overloads, deserialization
            // comes first, so parse errors take precedence over size errors there.
            RenderAsPngCore(filePath, template, data, renderer, width, height, strictDataMatching);
        }

        /// <summary>
        /// Rendert ein Chart anhand einer <see cref="ChartContainerFile"/> und exportiert
        /// das Ergebnis als PNG-Grafik.
        /// </summary>
        /// <param name="filePath">Ziel-Pfad der PNG-Datei.</param>
        /// <param name="container">Der Chart-Container (geladen oder manuell erstellt).</param>
        /// <param name="renderer">Der zu verwendende Renderer.</param>
        /// <param name="size">Exportgroesse auswaehlen.</param>
        /// <param name="customWidth">Breite (nur bei <see cref="ChartExportSize.Custom"/>).</param>
        /// <param name="customHeight">Hoehe (nur bei <see cref="ChartExportSize.Custom"/>).</param>
        /// <param name="strictDataMatching">
        /// Wenn true, wird eine <see cref="ChartDataMismatchException"/> geworfen,
        /// falls ein Chart ohne passende Daten gerendert wuerde.
        /// </param>
        public void RenderAsPng(string filePath, ChartContainerFile container, IChartRenderer renderer,
            ChartExportSize size = ChartExportSize.Medium_1280x800, int? customWidth = null, int? customHeight = null,
            bool strictDataMatching = false)
            {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentNullException.ThrowIfNull(renderer);
            (int width, int height) = ResolveExportSize(size, customWidth, customHeight);
            RenderAsPngCore(filePath, container.Template, container.Data, renderer, width, height, strictDataMatching);
        }

        /// <summary>
        /// Rendert ein Chart anhand einer <see cref="ChartContainerFile"/> mit automatischer
        /// Renderer-Suche aus einer Liste von Renderern und exportiert als PNG.
        /// </summary>
        /// <param name="filePath">Ziel-Pfad der PNG-Datei.</param>
        /// <param name="container">Der Chart-Container.</param>
        /// <param name="renderers">Liste verfuegbarer Renderer.</param>
        /// <param name="size">Exportgroesse auswaehlen.</param>
        /// <param name="customWidth">Breite (nur bei <see cref="ChartExportSize.Custom"/>).</param>
        /// <param name="customHeight">Hoehe (nur bei <see cref="ChartExportSize.Custom"/>).</param>
        /// <param name="strictDataMatching">
        /// Wenn true, wird eine <see cref="ChartDataMismatchException"/> geworfen,
        /// falls ein Chart ohne passende Daten gerendert wuerde.
        /// </param>
        public void RenderAsPng(string filePath, ChartContainerFile container,
            IEnumerable<IChartRenderer> renderers, ChartExportSize size = ChartExportSize.Medium_1280x800,
            int? customWidth = null, int? customHeight = null, bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentNullException.ThrowIfNull(renderers);

            IChartRenderer? renderer = renderers.FirstOrDefault(
                r => r.DisplayName == container.RendererName)
                ?? throw new InvalidOperationException(
                    $"Kein Renderer mit dem Namen '{container.RendererName}' gefunden.");

            (int width, int height) = ResolveExportSize(size, customWidth, customHeight);
            RenderAsPngCore(filePath, container.Template, container.Data, renderer, width, height, strictDataMatching);
        }

        /// <summary>
        /// Rendert ein Chart aus JSON-Strings und exportiert als PNG. Nuetzlich fuer Datenbanken
        /// oder Clipboard-Inhalte.
        /// </summary>
        /// <param name="filePath">Ziel-Pfad der PNG-Datei.</param>
        /// <param name="templateJson">Template-JSON.</param>
        /// <param name="dataJson">Daten-JSON.</param>
        /// <param name="renderer">Der zu verwendende Renderer.</param>
        /// <param name="size">Exportgroesse auswaehlen.</param>
        /// <param name="customWidth">Breite (nur bei <see cref="ChartExportSize.Custom"/>).</param>
        /// <param name="customHeight">Hoehe (nur bei <see cref="ChartExportSize.Custom"/>).</param>
        /// <param name="strictDataMatching">
        /// Wenn true, wird eine <see cref="ChartDataMismatchException"/> geworfen,
        /// falls ein Chart ohne passende Daten gerendert wuerde.
        /// </param>
        public void RenderAsPng(string filePath, string templateJson, string dataJson,
            IChartRenderer renderer, ChartExportSize size = ChartExportSize.Medium_1280x800,
            int? customWidth = null, int? customHeight = null, bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(renderer);
            ArgumentException.ThrowIfNullOrWhiteSpace(templateJson);
            ArgumentException.ThrowIfNullOrWhiteSpace(dataJson);

            ChartTemplate template = ChartTemplateSerializer.Deserialize(templateJson);
            ChartDataContainer data = ChartDataSerializer.Deserialize(dataJson);

            (int width, int height) = ResolveExportSize(size, customWidth, customHeight);
            RenderAsPngCore(filePath, template, data, renderer, width, height, strictDataMatching);
        }

        /// <summary>
        /// Rendert ein Chart aus Template- und Daten-Streams und exportiert als PNG.
        /// </summary>
        /// <param name="filePath">Ziel-Pfad der PNG-Datei.</param>
        /// <param name="templateStream">Stream mit dem Template-JSON (UTF-8).</param>
        /// <param name="dataStream">Stream mit dem Daten-JSON (UTF-8).</param>
        /// <param name="renderer">Der zu verwendende Renderer.</param>
        /// <param name="size">Exportgroesse auswaehlen.</param>
        /// <param name="customWidth">Breite (nur bei <see cref="ChartExportSize.Custom"/>).</param>
        /// <param name="customHeight">Hoehe (nur bei <see cref="ChartExportSize.Custom"/>).</param>
        /// <param name="strictDataMatching">
        /// Wenn true, wird eine <see cref="ChartDataMismatchException"/> geworfen,
        /// falls ein Chart ohne passende Daten gerendert wuerde.
        /// </param>
        public void RenderAsPng(string filePath, Stream templateStream, Stream dataStream,
            IChartRenderer renderer, ChartExportSize size = ChartExportSize.Medium_1280x800,
            int? customWidth = null, int? customHeight = null, bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(renderer);
            ArgumentNullException.ThrowIfNull(templateStream);
            ArgumentNullException.ThrowIfNull(dataStream);

            ChartTemplate template = ChartTemplateSerializer.Deserialize(templateStream);
            ChartDataContainer data = ChartDataSerializer.Deserialize(dataStream);

            (int width, int height) = ResolveExportSize(size, customWidth, customHeight);
            RenderAsPngCore(filePath, template, data, renderer, width, height, strictDataMatching);
        }

        /// <summary>
        /// Rendert ein Chart aus Template- und Daten-Dateien und exportiert als PNG.
        /// </summary>
        /// <param name="filePath">Ziel-Pfad der PNG-Datei.</param>
        /// <param name="templateFilePath">Pfad zur .cct-Template-Datei.</param>
        /// <param name="dataFilePath">Pfad zur .json-Daten-Datei.</param>
        /// <param name="renderer">Der zu verwendende Renderer.</param>
        /// <param name="size">Exportgroesse auswaehlen.</param>
        /// <param name="customWidth">Breite (nur bei <see cref="ChartExportSize.Custom"/>).</param>
        /// <param name="customHeight">Hoehe (nur bei <see cref="ChartExportSize.Custom"/>).</param>
        /// <param name="strictDataMatching">
        /// Wenn true, wird eine <see cref="ChartDataMismatchException"/> geworfen,
        /// falls ein Chart ohne passende Daten gerendert wuerde.
        /// </param>
        public void RenderFromFilesAsPng(string filePath, string templateFilePath, string dataFilePath,
            IChartRenderer renderer, ChartExportSize size = ChartExportSize.Medium_1280x800,
            int? customWidth = null, int? customHeight = null, bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(renderer);
            ArgumentException.ThrowIfNullOrWhiteSpace(templateFilePath);
            ArgumentException.ThrowIfNullOrWhiteSpace(dataFilePath);

            ChartTemplate template;
            using (FileStream templateStream = File.OpenRead(templateFilePath))
            {
                template = ChartTemplateSerializer.Deserialize(templateStream);
            }

            ChartDataContainer data;
            using (FileStream dataStream = File.OpenRead(dataFilePath))
            {
                data = ChartDataSerializer.Deserialize(dataStream);
            }

            (int width, int height) = ResolveExportSize(size, customWidth, customHeight);
            RenderAsPngCore(filePath, template, data, renderer, width, height, strictDataMatching);
        }

        /// <summary>
        /// Kerne-Logik fuer PNG-Export: validiert, erstellt ein Chart-Control ueber den Renderer,
        /// rendert und speichert das Ergebnis als PNG.
        /// </summary>
        private void RenderAsPngCore(string filePath, ChartTemplate template, ChartDataContainer data,
            IChartRenderer renderer, int width, int height, bool strictDataMatching)
        {
            // The file path is checked only at this point. In the overloads that parse input
            // first, a blank path is reported after the JSON has been read.
            ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
            ValidateTemplate(template);

            // Each export gets a new control from the renderer. An on-screen control the caller
            // may be showing is never touched by the PNG export.
            FrameworkElement chartControl = renderer.CreateChartControl();
            renderer.Render(chartControl, template, data, strictDataMatching);
            renderer.ExportToPng(chartControl, filePath, width, height);
        }

        /// <summary>
        /// The preset sizes all have the same 16:10 aspect ratio. For example, 1280 / 800 = 1.6 and
        /// 2560 / 1600 = 1.6. Custom sizes are not held to that ratio.
        /// </summary>
        private static (int width, int height) ResolveExportSize(ChartExportSize size, int? customWidth, int? customHeight)
        {
            switch (size)
            {
                // For every preset, customWidth and customHeight are ignored, even when they are
                // set.
                case ChartExportSize.Small_640x400:
                    return (640, 400);
                case ChartExportSize.Medium_1280x800:
                    return (1280, 800);
                case ChartExportSize.Large_1920x1200:
                    return (1920, 1200);
                case ChartExportSize.ExtraLarge_2560x1600:
                    return (2560, 1600);
                case ChartExportSize.Custom:
                    // Custom needs both dimensions. A missing width throws before the height is
                    // looked at.
                    int width = customWidth
                        ?? throw new ArgumentException("customWidth is required for ChartExportSize.Custom.",
                            nameof(customWidth));
                    int height = customHeight
                        ?? throw new ArgumentException("customHeight is required for ChartExportSize.Custom.",
                            nameof(customHeight));
                    // Each dimension must lie in 1..MaxExportDimension inclusive. Zero and
                    // negative values are rejected, and 16384 is still accepted.
                    if (width <= 0 || width > MaxExportDimension)
                        throw new ArgumentOutOfRangeException(nameof(customWidth),
                            $"Breite muss zwischen 1 und {MaxExportDimension} px liegen.");
                    if (height <= 0 || height > MaxExportDimension)
                        throw new ArgumentOutOfRangeException(nameof(customHeight),
                            $"Höhe muss zwischen 1 und {MaxExportDimension} px liegen.");
                    return (width, height);
                // Enum values outside the listed cases, including values cast from an integer,
                // throw here rather than falling back to a default size.
                default:
                    throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        // --- Container erstellen ---

        /// <summary>
        /// Erstellt ein neues <see cref="ChartContainerFile"/> anhand von Template, Daten und Renderer.
        /// Template, Daten und Renderer-Name werden im Container zusammengefasst.
        /// </summary>
        /// <param name="template">Chart-Template mit allen Einstellungen.</param>
        /// <param name="data">Daten-Container mit den Datenreihen.</param>
        /// <param name="renderer">Renderer, dessen Name im Container gespeichert wird.</param>
        public ChartContainerFile CreateContainerFile(ChartTemplate template, ChartDataContainer data,
            IChartRenderer renderer)
        {
            ArgumentNullException.ThrowIfNull(renderer);
            ArgumentNullException.ThrowIfNull(template);
            ArgumentNullException.ThrowIfNull(data);

            ValidateTemplate(template);
            // The renderer's DisplayName is stored as the name, which the list-based overloads
            // later use to find the renderer again. It has to match that renderer's DisplayName
            // exactly for the lookup to succeed.
            return ChartContainerFile.Create(template, data, renderer.DisplayName);
        }

        /// <summary>
        /// Erstellt ein neues <see cref="ChartContainerFile"/> anhand von Template, Daten und
        /// einem Renderer-Namen.
        /// </summary>
        /// <param name="template">Chart-Template mit allen Einstellungen.</param>
        /// <param name="data">Daten-Container mit den Datenreihen.</param>
        /// <param name="rendererName">Der Name des Renderers (wird im Container gespeichert).</param>
        public ChartContainerFile CreateContainerFile(ChartTemplate template, ChartDataContainer data,
            string rendererName)
        {
            ArgumentNullException.ThrowIfNull(template);
            ArgumentNullException.ThrowIfNull(data);

            ValidateTemplate(template);
            return ChartContainerFile.Create(template, data, rendererName);
        }

        /// <summary>
        /// Erstellt ein <see cref="ChartContainerFile"/> und speichert es als .cctx-Datei.
        /// </summary>
        /// <param name="filePath">Zielpfad der .cctx-Datei.</param>
        /// <param name="template">Chart-Template mit allen Einstellungen.</param>
        /// <param name="data">Daten-Container mit den Datenreihen.</param>
        /// <param name="renderer">Renderer, dessen Name im Container gespeichert wird.</param>
        public void SaveContainerFile(string filePath, ChartTemplate template, ChartDataContainer data,
            IChartRenderer renderer)
        {
            CreateContainerFile(template, data, renderer).Save(filePath);
        }

        /// <summary>
        /// Erstellt ein <see cref="ChartContainerFile"/> und speichert es als .cctx-Datei.
        /// </summary>
        /// <param name="filePath">Zielpfad der .cctx-Datei.</param>
        /// <param name="template">Chart-Template mit allen Einstellungen.</param>
        /// <param name="data">Daten-Container mit den Datenreihen.</param>
        /// <param name="rendererName">Der Name des Renderers.</param>
        public void SaveContainerFile(string filePath, ChartTemplate template, ChartDataContainer data,
            string rendererName)
        {
            CreateContainerFile(template, data, rendererName).Save(filePath);
        }

        /// <summary>
        /// Erstellt ein <see cref="ChartContainerFile"/> und speichert es auf einem Stream.
        /// </summary>
        /// <param name="stream">Ziel-Stream.</param>
        /// <param name="template">Chart-Template mit allen Einstellungen.</param>
        /// <param name="data">Daten-Container mit den Datenreihen.</param>
        /// <param name="renderer">Renderer, dessen Name im Container gespeichert wird.</param>
        public void SaveContainerFile(Stream stream, ChartTemplate template, ChartDataContainer data,
            IChartRenderer renderer)
        {
            CreateContainerFile(template, data, renderer).Save(stream);
        }

        /// <summary>
        /// Erstellt ein <see cref="ChartContainerFile"/> und speichert es auf einem Stream.
        /// </summary>
        /// <param name="stream">Ziel-Stream.</param>
        /// <param name="template">Chart-Template mit allen Einstellungen.</param>
        /// <param name="data">Daten-Container mit den Datenreihen.</param>
        /// <param name="rendererName">Der Name des Renderers.</param>
        public void SaveContainerFile(Stream stream, ChartTemplate template, ChartDataContainer data,
            string rendererName)
        {
            CreateContainerFile(template, data, rendererName).Save(stream);
        }

        /// <summary>
        /// Laedt ein <see cref="ChartContainerFile"/> aus einer .cctx-Datei.
        /// </summary>
        /// <param name="filePath">Pfad zur .cctx-Containerdatei.</param>
        public ChartContainerFile LoadContainerFile(string filePath)
        {
            // Loading does not validate the template. An invalid template is reported only when
            // the container is rendered or exported.
            return ChartContainerFile.Load(filePath);
        }

        /// <summary>
        /// Laedt ein <see cref="ChartContainerFile"/> aus einem Stream.
        /// </summary>
        /// <param name="stream">Stream mit dem .cctx-Inhalt.</param>
        public ChartContainerFile LoadContainerFile(Stream stream)
        {
            return ChartContainerFile.Load(stream);
        }

        /// <summary>
        /// Laedt ein Template aus einem JSON-String.
        /// </summary>
        public ChartTemplate LoadTemplate(string json)
        {
            // Only null is rejected here. Empty or whitespace JSON is passed to the deserializer,
            // unlike the Render overloads, which reject whitespace before parsing.
            ArgumentNullException.ThrowIfNull(json);
            return ChartTemplateSerializer.Deserialize(json);
        }

        // --- Native Datenformat-Export ---

        /// <summary>
        /// Serialisiert einen Daten-Container als natives JSON-Format.
        /// </summary>
        public string ExportNativeJson(ChartDataContainer container)
        {
            ArgumentNullException.ThrowIfNull(container);
            return ChartDataSerializer.Serialize(container);
        }

        /// <summary>
        /// Exportiert einen Daten-Container in eine native JSON-Datei (UTF-8).
        /// </summary>
        public void ExportNativeJson(ChartDataContainer container, string filePath)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
            // With Encoding.UTF8, File.WriteAllText writes a byte order mark at the start of the
            // file. The stream overload below writes the bytes without one, so the two outputs
            // differ in their first three bytes.
            File.WriteAllText(filePath, ChartDataSerializer.Serialize(container), System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Schreibt einen Daten-Container als natives JSON (UTF-8) in einen Stream.
        /// </summary>
        public void ExportNativeJson(ChartDataContainer container, Stream stream)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentNullException.ThrowIfNull(stream);
            // The whole JSON is built in memory as a string and then as a byte array before
            // writing. The write starts at the stream's current position, and the stream is left
            // open and unflushed.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(ChartDataSerializer.Serialize(container));
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Asynchronously exportiert einen Daten-Container in eine native JSON-Datei.
        /// </summary>
        public Task ExportNativeJsonAsync(ChartDataContainer container, string filePath,
            CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
            // The token only prevents the export from starting. Once ExportNativeJson is running,
            // it is not cancelled. The argument checks run on the calling thread, so null
            // arguments throw immediately rather than through the task.
            return Task.Run(() => ExportNativeJson(container, filePath), ct);
        }

        /// <summary>
        /// Asynchronously schreibt einen Daten-Container als natives JSON in einen Stream.
        /// </summary>
        public Task ExportNativeJsonAsync(ChartDataContainer container, Stream stream,
            CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentNullException.ThrowIfNull(stream);
            return Task.Run(() => ExportNativeJson(container, stream), ct);
        }

        // --- OAX.json-Export ---

        /// <summary>
        /// Exportiert einen Daten-Container als OAX.json-Datei.
        /// </summary>
        public void ExportOaxJson(ChartDataContainer container, string filePath,
            IProgress<int>? progress = null)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

            // FileMode.Create truncates an existing file before the export starts. If the export
            // throws, the file is left holding whatever was written up to that point.
            using var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            OaxJsonImporter.Export(container, fs, progress);
        }

        /// <summary>
        /// Schreibt einen Daten-Container als OAX.json-JSON in einen Stream.
        /// </summary>
        public void ExportOaxJson(ChartDataContainer container, Stream stream,
            IProgress<int>? progress = null)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentNullException.ThrowIfNull(stream);
            OaxJsonImporter.Export(container, stream, progress);
        }

        /// <summary>
        /// Asynchronously exportiert als OAX.json in eine Datei.
        /// </summary>
        public async Task ExportOaxJsonAsync(ChartDataContainer container, string filePath,
            IProgress<int>? progress = null, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

            // The method is async and awaits the export so that the using declaration keeps the
            // FileStream open until ExportAsync has finished. If the task were returned without
            // awaiting, the stream would be disposed while the export was still writing.
            using var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            await OaxJsonImporter.ExportAsync(container, fs, progress, ct);
        }

        /// <summary>
        /// Asynchronously schreibt als OAX.json in einen Stream.
        /// </summary>
        public Task ExportOaxJsonAsync(ChartDataContainer container, Stream stream,
            IProgress<int>? progress = null, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentNullException.ThrowIfNull(stream);
            return OaxJsonImporter.ExportAsync(container, stream, progress, ct);
        }

        /// <summary>
        /// Erstellt aus JSON Template- und Daten-Strings eine ChartContainerFile.
        /// </summary>
        /// <param name="templateJson">Template-JSON.</param>
        /// <param name="dataJson">Daten-JSON.</param>
        /// <param name="targetPath">Zielpfad der Containerdatei.</param>
        /// <returns>True, wenn das Erstellen erfolgreich war.</returns>
        public bool CreateContainerFileFromJson(string templateJson, string dataJson, string targetPath)
        {
            // The container is first written next to the target with a ".tmp" suffix. The target
            // is replaced only after Save has completed, so a failed parse, validation or save
            // leaves any existing target file unchanged.
            string tempPath = targetPath + ".tmp";
            try
            {
                ChartTemplate template = ChartTemplateSerializer.Deserialize(templateJson);
                ChartDataContainer data = ChartDataSerializer.Deserialize(dataJson);
                ValidateTemplate(template);

                // Containers built by these helpers always store "unspecified" as the renderer
                // name. The overloads that look up a renderer by name can only resolve such a
                // container through a renderer whose DisplayName is exactly "unspecified".
                ChartContainerFile containerFile = ChartContainerFile.Create(template, data, "unspecified");

                containerFile.Save(tempPath);
                // The overwrite flag is true, so an existing target is replaced in a single move
                // rather than being deleted first.
                File.Move(tempPath, targetPath, true);
                return true;
            }
            catch (Exception)
            {
                // Cleanup is best-effort. The inner catch keeps a failing delete from replacing
                // the original failure, and every exception ends as a false return with no details
                // passed on.
                try { File.Delete(tempPath); } catch { }
                return false;
            }
        }

        /// <summary>
        /// Erstellt aus zwei Streams (Template und Daten) eine ChartContainerFile.
        /// </summary>
        /// <param name="templateStream">Stream mit Template-JSON.</param>
        /// <param name="dataStream">Stream mit Daten-JSON.</param>
        /// <param name="targetPath">Zielpfad der Containerdatei.</param>
        /// <returns>True, wenn das Erstellen erfolgreich war.</returns>
        public bool CreateContainerFileFromJson(Stream templateStream, Stream dataStream, string targetPath)
        {
            string tempPath = targetPath + ".tmp";
            try
            {
                ChartTemplate template = ChartTemplateSerializer.Deserialize(templateStream);
                ChartDataContainer data = ChartDataSerializer.Deserialize(dataStream);
                ValidateTemplate(template);

                ChartContainerFile containerFile = ChartContainerFile.Create(template, data, "unspecified");

                containerFile.Save(tempPath);
                File.Move(tempPath, targetPath, true);
                return true;
            }
            catch (Exception)
            {
                try { File.Delete(tempPath); } catch { }
                return false;
            }
        }

        /// <summary>
        /// Erstellt eine ChartContainerFile aus JSON-Strings und schreibt sie direkt in einen Stream.
        /// </summary>
        public bool CreateContainerFileFromJson(string templateJson, string dataJson, Stream outputStream)
        {
            try
            {
                ChartTemplate template = ChartTemplateSerializer.Deserialize(templateJson);
                ChartDataContainer data = ChartDataSerializer.Deserialize(dataJson);
                ValidateTemplate(template);
                // Nothing is written to outputStream until parsing and validation have succeeded.
                // If Save itself throws, bytes already written stay in the stream. The stream is
                // neither flushed, rewound nor disposed here; the caller owns it.
                ChartContainerFile.Create(template, data, "unspecified").Save(outputStream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Erstellt eine ChartContainerFile aus zwei Streams und schreibt sie direkt in einen Stream.
        /// </summary>
        public bool CreateContainerFileFromJson(Stream templateStream, Stream dataStream, Stream outputStream)
        {
            try
            {
                ChartTemplate template = ChartTemplateSerializer.Deserialize(templateStream);
                ChartDataContainer data = ChartDataSerializer.Deserialize(dataStream);
                ValidateTemplate(template);
                ChartContainerFile.Create(template, data, "unspecified").Save(outputStream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Erstellt eine ChartContainerFile, indem das Template aus einer Datei und die Daten aus einem
        /// JSON-String geladen werden, und schreibt das Ergebnis in einen Zielpfad.
        /// </summary>
        /// <param name="templateFilePath">Pfad zur .cct-Template-Datei.</param>
        /// <param name="dataJson">Daten-JSON-String.</param>
        /// <param name="targetPath">Zielpfad der Containerdatei.</param>
        /// <returns>True, wenn das Erstellen erfolgreich war.</returns>
        public bool CreateContainerFileFromJsonFile(string templateFilePath, string dataJson, string targetPath)
        {
            string tempPath = targetPath + ".tmp";
            try
            {
                using FileStream templateStream = File.OpenRead(templateFilePath);
                ChartTemplate template = ChartTemplateSerializer.Deserialize(templateStream);
                ChartDataContainer data = ChartDataSerializer.Deserialize(dataJson);
                ValidateTemplate(template);

                ChartContainerFile containerFile = ChartContainerFile.Create(template, data, "unspecified");

                containerFile.Save(tempPath);
                File.Move(tempPath, targetPath, true);
                return true;
            }
            catch (Exception)
            {
                try { File.Delete(tempPath); } catch { }
                return false;
            }
        }

        /// <summary>
        /// Erstellt eine ChartContainerFile, indem das Template aus einer Datei und die Daten aus einem
        /// Stream geladen werden, und schreibt das Ergebnis in einen Zielpfad.
        /// </summary>
        /// <param name="templateFilePath">Pfad zur .cct-Template-Datei.</param>
        /// <param name="dataStream">Stream mit Daten-JSON.</param>
        /// <param name="targetPath">Zielpfad der Containerdatei.</param>
        /// <returns>True, wenn das Erstellen erfolgreich war.</returns>
        public bool CreateContainerFileFromJsonFile(string templateFilePath, Stream dataStream, string targetPath)
        {
            string tempPath = targetPath + ".tmp";
            try
            {
                using FileStream templateStream = File.OpenRead(templateFilePath);
                ChartTemplate template = ChartTemplateSerializer.Deserialize(templateStream);
                ChartDataContainer data = ChartDataSerializer.Deserialize(dataStream);
                ValidateTemplate(template);

                ChartContainerFile containerFile = ChartContainerFile.Create(template, data, "unspecified");

                containerFile.Save(tempPath);
                File.Move(tempPath, targetPath, true);
                return true;
            }
            catch (Exception)
            {
                try { File.Delete(tempPath); } catch { }
                return false;
            }
        }

        /// <summary>
        /// Erstellt eine ChartContainerFile, indem das Template aus einer Datei und die Daten aus einem
        /// JSON-String geladen werden, und schreibt das Ergebnis direkt in einen Stream.
        /// </summary>
        /// <param name="templateFilePath">Pfad zur .cct-Template-Datei.</param>
        /// <param name="dataJson">Daten-JSON-String.</param>
        /// <param name="outputStream">Zielstream fuer die erstelle ChartContainerFile.</param>
        /// <returns>True, wenn das Erstellen erfolgreich war.</returns>
        public bool CreateContainerFileFromJsonFile(string templateFilePath, string dataJson, Stream outputStream)
        {
            try
            {
                using FileStream templateStream = File.OpenRead(templateFilePath);
                ChartTemplate template = ChartTemplateSerializer.Deserialize(templateStream);
                ChartDataContainer data = ChartDataSerializer.Deserialize(dataJson);
                ValidateTemplate(template);
                ChartContainerFile.Create(template, data, "unspecified").Save(outputStream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Erstellt eine ChartContainerFile, indem das Template aus einer Datei und die Daten aus einem
        /// Stream geladen werden, und schreibt das Ergebnis direkt in einen Stream.
        /// </summary>
        /// <param name="templateFilePath">Pfad zur .cct-Template-Datei.</param>
        /// <param name="dataStream">Stream mit Daten-JSON.</param>
        /// <param name="outputStream">Zielstream fuer die erstelle ChartContainerFile.</param>
        /// <returns>True, wenn das Erstellen erfolgreich war.</returns>
        public bool CreateContainerFileFromJsonFile(string templateFilePath, Stream dataStream, Stream outputStream)
        {
            try
            {
                using FileStream templateStream = File.OpenRead(templateFilePath);
                ChartTemplate template = ChartTemplateSerializer.Deserialize(templateStream);
                ChartDataContainer data = ChartDataSerializer.Deserialize(dataStream);
                ValidateTemplate(template);
                ChartContainerFile.Create(template, data, "unspecified").Save(outputStream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Erstellt eine ChartContainerFile, indem Template und Daten aus Dateien geladen werden,
        /// und schreibt das Ergebnis in einen Zielpfad.
        /// </summary>
        /// <param name="templateFilePath">Pfad zur .cct-Template-Datei.</param>
        /// <param name="dataFilePath">Pfad zur Daten-Datei.</param>
        /// <param name="targetPath">Zielpfad der Containerdatei.</param>
        /// <returns>True, wenn das Erstellen erfolgreich war.</returns>
        public bool CreateContainerFileFromJsonFiles(string templateFilePath, string dataFilePath,
            string targetPath)
        {
            string tempPath = targetPath + ".tmp";
            try
            {
                using FileStream templateStream = File.OpenRead(templateFilePath);
                // The using declarations keep the template stream, and further down the data
                // stream, open until the end of the try block. Both files therefore stay open
                // while the container is saved and moved.
                ChartTemplate template = ChartTemplateSerializer.Deserialize(templateStream);

                using FileStream dataStream = File.OpenRead(dataFilePath);
                ChartDataContainer data = ChartDataSerializer.Deserialize(dataStream);
                ValidateTemplate(template);

                ChartContainerFile containerFile = ChartContainerFile.Create(template, data, "unspecified");

                containerFile.Save(tempPath);
                File.Move(tempPath, targetPath, true);
                return true;
            }
            catch (Exception)
            {
                try { File.Delete(tempPath); } catch { }
                return false;
            }
        }

        /// <summary>
        /// Erstellt eine ChartContainerFile, indem Template und Daten aus Dateien geladen werden,
        /// und schreibt das Ergebnis direkt in einen Stream.
        /// </summary>
        /// <param name="templateFilePath">Pfad zur .cct-Template-Datei.</param>
        /// <param name="dataFilePath">Pfad zur Daten-Datei.</param>
        /// <param name="outputStream">Zielstream fuer die erstelle ChartContainerFile.</param>
        /// <returns>True, wenn das Erstellen erfolgreich war.</returns>
        public bool CreateContainerFileFromJsonFiles(string templateFilePath, string dataFilePath,
            Stream outputStream)
        {
            try
            {
                using FileStream templateStream = File.OpenRead(templateFilePath);
                ChartTemplate template = ChartTemplateSerializer.Deserialize(templateStream);

                using FileStream dataStream = File.OpenRead(dataFilePath);
                ChartDataContainer data = ChartDataSerializer.Deserialize(dataStream);
                ValidateTemplate(template);

                ChartContainerFile.Create(template, data, "unspecified").Save(outputStream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Asynchron: Erstellt eine ChartContainerFile aus JSON-Strings.
        /// </summary>
        public Task<bool> CreateContainerFileFromJsonAsync(string templateJson, string dataJson,
            string targetPath, CancellationToken ct = default) =>
            Task.Run(() => CreateContainerFileFromJson(templateJson, dataJson, targetPath), ct);

        /// <summary>
        /// Asynchron: Erstellt eine ChartContainerFile aus zwei Streams.
        /// </summary>
        public Task<bool> CreateContainerFileFromJsonAsync(Stream templateStream, Stream dataStream,
            string targetPath, CancellationToken ct = default) =>
            Task.Run(() => CreateContainerFileFromJson(templateStream, dataStream, targetPath), ct);

        /// <summary>
        /// Asynchron: Erstellt eine ChartContainerFile, indem das Template aus einer Datei und die Daten
        /// aus einem JSON-String geladen werden.
        /// </summary>
        public Task<bool> CreateContainerFileFromJsonFileAsync(string templateFilePath, string dataJson,
            string targetPath, CancellationToken ct = default) =>
            Task.Run(() => CreateContainerFileFromJsonFile(templateFilePath, dataJson, targetPath), ct);

        /// <summary>
        /// Asynchron: Erstellt eine ChartContainerFile, indem das Template aus einer Datei und die Daten
        /// aus einem Stream geladen werden.
        /// </summary>
        public Task<bool> CreateContainerFileFromJsonFileAsync(string templateFilePath, Stream dataStream,
            string targetPath, CancellationToken ct = default) =>
            Task.Run(() => CreateContainerFileFromJsonFile(templateFilePath, dataStream, targetPath), ct);

        /// <summary>
        /// Asynchron: Erstellt eine ChartContainerFile, indem Template und Daten aus Dateien geladen werden.
        /// </summary>
        public Task<bool> CreateContainerFileFromJsonFilesAsync(string templateFilePath, string dataFilePath,
            string targetPath, CancellationToken ct = default) =>
            Task.Run(() => CreateContainerFileFromJsonFiles(templateFilePath, dataFilePath, targetPath), ct);

        /// <summary>
        /// Importiert Daten aus einer Datei. OAX.json-Dateien werden ueber den OAX-Importer gelesen,
        /// andere Dateien als natives JSON.
        /// </summary>
        /// <param name="filePath">Pfad zur Daten-Datei.</param>
        /// <param name="progress">Optional fuer den Fortschritt in Prozent (0-100).</param>
        /// <param name="ct">Optionales Cancellation-Token.</param>
        /// <returns>Ein ChartDataContainer mit den importierten Daten.</returns>
        public Task<ChartDataContainer> ImportDataAsync(string filePath, IProgress<int>? progress = null,
            CancellationToken ct = default)
        {
            // The format check runs synchronously on the calling thread before any task starts.
            // The native read below runs inside Task.Run, so its exceptions surface through the
            // returned task rather than at the call.
            if (IsOaxDataFile(filePath))
                return OaxJsonImporter.ImportAsync(filePath, progress, ct);

            // The token passed to Task.Run only stops the work from starting. Once the read has
            // begun, it runs to completion. Progress is reported only as 0 and 100 on this path,
            // with nothing in between.
            return Task.Run(() =>
            {
                progress?.Report(0);
                string json = File.ReadAllText(filePath);
                ChartDataContainer data = ChartDataSerializer.Deserialize(json);
                progress?.Report(100);
                return data;
            }, ct);
        }

        /// <summary>
        /// Prueft anhand der ersten Bytes, ob eine Daten-Datei das Feld "structureType"
        /// enthaelt und somit als OAX.json gelesen wird.
        /// </summary>
        private static bool IsOaxDataFile(string filePath)
        {
            try
            {
                // Only the first 256 bytes are read. A file whose "structureType" key appears
                // after that is not recognised here and is imported as native JSON. The buffer is
                // on the stack, so this check allocates nothing on the heap except the decoded
                // string.
                Span<byte> buf = stackalloc byte[256];
                using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read,
                    FileShare.Read, bufferSize: 512);
                int n = fs.Read(buf);
                // The slice is cut at exactly n bytes, so a multi-byte UTF-8 character split at
                // the end decodes to a replacement character. The ASCII key being searched for is
                // not affected by this.
                string head = System.Text.Encoding.UTF8.GetString(buf[..n]);
                return head.Contains("\"structureType\"", StringComparison.Ordinal);
            }
            catch
            {
                // Any failure here returns false, including a missing or locked file. The caller
                // then takes the native path, and the same file error comes up again from
                // File.ReadAllText.
                return false;
            }
        }

        // --- Chart-Darstellung sichern ---

        /// <summary>
        /// Extrahiert und erstellt eine <see cref="ChartContainerFile"/> aus einem bereits
        /// gerenderten Chart-Control. Damit koennen Formatierungsaenderungen, die per API am
        /// Control vorgenommen wurden, rekonstruiert und gespeichert werden.
        /// </summary>
        /// <param name="chartControl">Das Chart-Control (z.B. ChartControl) mit der aktuellen Darstellung.</param>
        /// <param name="renderer">Der zu verwendende Renderer.</param>
        public ChartContainerFile CreateContainerFile(FrameworkElement chartControl, IChartRenderer renderer)
        {
            ArgumentNullException.ThrowIfNull(chartControl);
            ArgumentNullException.ThrowIfNull(renderer);
            // No validation is done on the extracted result. What ends up in the container depends
            // entirely on the renderer's ExtractContainerFile.
            return renderer.ExtractContainerFile(chartControl);
        }

        /// <summary>
        /// Extrahiert die Chart-Darstellung eines bereits gerenderten Controls und speichert sie
        /// als <see cref="ChartContainerFile"/> in der angegebenen Datei.
        /// </summary>
        /// <param name="filePath">Zielpfad der .cctx-Datei.</param>
        /// <param name="chartControl">Das Chart-Control (z.B. ChartControl) mit der aktuellen Darstellung.</param>
        /// <param name="renderer">Der zu verwendende Renderer.</param>
        public void SaveContainerFile(string filePath, FrameworkElement chartControl,
            IChartRenderer renderer)
        {
            // The container is saved exactly as the renderer extracted it. No template validation
            // happens on this path.
            CreateContainerFile(chartControl, renderer).Save(filePath);
        }

        /// <summary>
        /// Extrahiert die Chart-Darstellung eines bereits gerenderten Controls und speichert sie
        /// als <see cref="ChartContainerFile"/> auf dem angegebenen Stream.
        /// </summary>
        /// <param name="stream">Ziel-Stream.</param>
        /// <param name="chartControl">Das Chart-Control (z.B. ChartControl) mit der aktuellen Darstellung.</param>
        /// <param name="renderer">Der zu verwendende Renderer.</param>
        public void SaveContainerFile(Stream stream, FrameworkElement chartControl,
            IChartRenderer renderer)
        {
            CreateContainerFile(chartControl, renderer).Save(stream);
        }

        // --- Daten-Anforderungen ---

        private static readonly IReadOnlyList<SeriesDataType> ArgumentTypes =
            new[] { SeriesDataType.String, SeriesDataType.Int32, SeriesDataType.Float,
                    SeriesDataType.Double, SeriesDataType.Decimal, SeriesDataType.DateTime };

        /// <summary>
        /// The value types allow TimeSpan but not String or DateTime. The argument types above
        /// allow String and DateTime but not TimeSpan. Every returned requirement refers to one of
        /// these two shared lists.
        /// </summary>
        private static readonly IReadOnlyList<SeriesDataType> ValueTypes =
            new[] { SeriesDataType.Int32, SeriesDataType.Float, SeriesDataType.Double,
                    SeriesDataType.Decimal, SeriesDataType.TimeSpan };

        /// <summary>
        /// Gibt die Liste der im Template referenzierten Datenserien mit ihrer Rolle
        /// und den erlaubten Datentypen zurueck. Damit kann der Aufrufer (z.B. eine
        /// Oberflaeche wie dorvitecDataGridChart) pruefen, ob das gewaehlte Template grundsaetzlich
        /// zu den eigenen Daten passt.
        /// </summary>
        /// <param name="template">Das zu pruefende Chart-Template.</param>
        /// <returns>Read-only Liste der benoetigten Datenserien mit ihren Anforderungen.</returns>
        public IReadOnlyList<ChartSeriesRequirement> GetRequiredSeries(ChartTemplate template)
        {
            ArgumentNullException.ThrowIfNull(template);

            // Order of the result: the argument series first if it is named, then one entry per
            // template series in template order. Duplicate names are not merged.
            List<ChartSeriesRequirement> required = new();

            // X-Achse (Argument-Serie)
            if (!string.IsNullOrEmpty(template.ArgumentDataSeriesName))
            {
                required.Add(new ChartSeriesRequirement(
                    template.ArgumentDataSeriesName,
                    ChartSeriesRole.Argument,
                    ArgumentTypes));
            }

            // Werte-Serien (Y-Achse)
            foreach (SeriesTemplate series in template.Series)
            {
                // DataSeriesName takes precedence and DisplayName is the fallback. For example, a
                // series with an empty DataSeriesName and DisplayName "Umsatz" requires a data
                // series named "Umsatz". A series with both empty is skipped.
                // CheckDataCompatibility uses the same rule, and the two have to stay in step.
                string name = string.IsNullOrEmpty(series.DataSeriesName) ? series.DisplayName : series.DataSeriesName;
                if (!string.IsNullOrEmpty(name))
                {
                    required.Add(new ChartSeriesRequirement(
                        name,
                        ChartSeriesRole.Value,
                        ValueTypes));
                }
            }

            return required;
        }

        /// <summary>
        /// Prueft, ob alle im Template referenzierten Datenserien im Daten-Container vorhanden sind.
        /// Wirft eine <see cref="ChartDataMismatchException"/> bei fehlenden Datenserien.
        /// </summary>
        /// <param name="template">Das zu pruefende Chart-Template.</param>
        /// <param name="data">Der zu verwendende Daten-Container.</param>
        /// <returns>True wenn alle benoetigten Datenserien vorhanden sind.</returns>
        public bool CheckDataCompatibility(ChartTemplate template, ChartDataContainer data)
        {
            ArgumentNullException.ThrowIfNull(template);
            ArgumentNullException.ThrowIfNull(data);

            // All missing series are collected before throwing, so a single exception names every
            // gap.
            List<string> missing = new();

            // X-Achse (Argument-Serie)
            if (!string.IsNullOrEmpty(template.ArgumentDataSeriesName) && !data.ContainsSeries(template.ArgumentDataSeriesName))
            {
                // The argument series is listed first and marked as the X axis, so it can be told
                // apart from value series that happen to have the same name.
                missing.Add($"X-Achse: \"{template.ArgumentDataSeriesName}\"");
            }

            // Werte-Serien (Y-Achse)
            foreach (SeriesTemplate series in template.Series)
            {
                string name = string.IsNullOrEmpty(series.DataSeriesName) ? series.DisplayName : series.DataSeriesName;
                if (!string.IsNullOrEmpty(name) && !data.ContainsSeries(name))
                {
                    missing.Add($"Serie: \"{name}\"");
                }
            }

            // Because a mismatch is reported only by throwing, the method never returns false. The
            // result is either true or a ChartDataMismatchException.
            if (missing.Count > 0)
                throw new ChartDataMismatchException(missing);

            return true;
        }

        // --- Validierung ---

        private static void ValidateTemplate(ChartTemplate template)
        {
            // Every path that renders, exports or builds a container from a template goes through
            // this check. Loading a container file or extracting one from a control does not, so
            // such templates are validated only when they are rendered.
            ChartValidationResult validation = ChartValidator.Validate(template);
            if (!validation.IsValid)
            {
                // All validation errors are joined with a line break into a single message, so the
                // caller sees every problem at once rather than only the first.
                throw new InvalidOperationException(
                    "Das ChartTemplate ist ungültig:\n" + string.Join("\n", validation.Errors));
            }
        }
    }
}
