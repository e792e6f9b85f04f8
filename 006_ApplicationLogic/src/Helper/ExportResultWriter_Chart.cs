/*
 * Exports a chart result's series data to a CSV or JSON file, optionally wrapped in a zip archive.
 * GetTask wraps WriteExportFile in a task, and WriteExportFile picks the output path and
 * dispatches on the setup's type. The CSV path runs through WriteChartFile_CSV into
 * WriteChartDataToCSV. The JSON path is handled by WriteChartFile_JSON, which writes labels
 * through WriteJsonValue. Both writers load every series' points fully into memory before writing
 * and report per-point or per-row progress through the optional task. When compression is on, the
 * plain file is written to a temporary path, zipped next to the target and then deleted.
 */
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ChartData;
using ApplicationLogic.DataObjects.ChartData.DataPoints;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tasks;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;

namespace ApplicationLogic.Helper;

/// <summary>
/// Holds no state; every call gets its inputs as arguments, and progress counters are locals of
/// each writer method.
/// </summary>
public static class ExportResultWriter_Chart
{
    /// <summary>
    /// The task's Func is not run here; the caller starts it. Its string result is the written
    /// path, or a text beginning with "EXCEPTION: " when anything in the export threw.
    /// </summary>
    public static NonCancelableFunctionTask<string> GetTask(ChartResult chartRes, ProjectResultExportSetupChart chartSetup, string targetFile)
    {
        NonCancelableFunctionTask<string> task = new NonCancelableFunctionTask<string>();
        // The lambda captures the task variable itself, so the writers can raise progress events
        // on the same task that runs them.
        task.Func = () =>
        {
            try
            {
                return WriteExportFile(chartRes, chartSetup, targetFile, task);
            }
            catch (Exception ex)
            {
                // Errors become a return value rather than an exception. Callers must check for
                // this prefix instead of catching.
                return $"EXCEPTION: {ex.Message}";
            }
        };

        return task;
    }

    /// <summary>
    /// Returns the path of the file that was produced: the data file, or the zip when compressing.
    /// It returns null when the data object is not a ChartDataObject or the type is neither CSV nor
    /// JSON. A ".zip" suffix on targetFile is always stripped, even without compression. For
    /// example, "out\chart.csv.zip" becomes "out\chart.csv", and that is where the plain file lands
    /// when CompressAfterExport is false.
    /// </summary>
    public static String? WriteExportFile(ChartResult chartRes, ProjectResultExportSetupChart chartSetup, String? targetFile, NonCancelableFunctionTask<string>? task = null)
    {
        // An existing zip at the requested path is deleted before anything is written, so it is
        // gone even if the export later fails.
        if (targetFile != null && targetFile.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
        {
            if (File.Exists(targetFile))
            {
                File.Delete(targetFile);
            }

            // LastIndexOf cuts at the final ".zip" only. For example, "a.zip.zip" becomes "a.zip".
            targetFile = targetFile.Substring(0, targetFile.LastIndexOf(".zip", StringComparison.OrdinalIgnoreCase));
        }

        String? writtenFile = null;
        // With compression, data goes to a fresh temporary file, and targetFile is only used later
        // to name the zip and its entry.
        String? validFilePath = chartSetup.CompressAfterExport ? Path.GetTempFileName() : targetFile;

        // The writers repeat this type check themselves; here it only decides whether any writer
        // runs at all.
        if (chartRes.DataObject is ChartDataObject chart)
        {
            switch (chartSetup.Type)
            {
                case ProjectResultExportSetupChartType.CSV:
                    {
                        writtenFile = WriteChartFile_CSV(chartRes, validFilePath, task);

                    }
                    break;

                case ProjectResultExportSetupChartType.JSON:
                    {
                        writtenFile = WriteChartFile_JSON(chartRes, validFilePath, task);
                    }
                    break;
            }
        }

        // The zip is built only when a writer returned a path that exists on disk. Otherwise
        // writtenFile is returned unchanged, possibly null.
        if (chartSetup.CompressAfterExport == true && string.IsNullOrWhiteSpace(writtenFile) == false && File.Exists(writtenFile))
        {
            // The zip path re-appends ".zip" to the stripped target, and the entry is named after
            // the target's file name. For example, target "out\chart.csv" gives zip
            // "out\chart.csv.zip" with entry name "chart.csv", paired with the temporary file as
            // source.
            String zipFilePath = FileHelper.CreateZipFile(targetFile + ".zip", (writtenFile, Path.GetFileName(targetFile)));

            // Failing to delete the temporary file is ignored, so a finished zip is still reported
            // as the result.
            try
            {
                File.Delete(writtenFile);

            }
            catch { }

            writtenFile = zipFilePath;
        }

        return writtenFile;
    }

    /// <summary>
    /// Thin wrapper around WriteChartDataToCSV. It returns the path on success and null when the
    /// data object is not a ChartDataObject.
    /// </summary>
    private static String? WriteChartFile_CSV(ChartResult chartRes, String targetFile, NonCancelableFunctionTask<string>? task)
    {
        if (chartRes.DataObject is not ChartDataObject cdo)
            return null;

        try
        {
            WriteChartDataToCSV(chartRes, cdo, targetFile, task);
            return targetFile;
        }
        catch (Exception ex)
        {
            // The original exception is kept as InnerException. Its message is embedded, so
            // GetTask's "EXCEPTION: " text still shows the underlying cause.
            throw new Exception($"Fehler beim Exportieren des Charts nach CSV: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Streams one JSON object per chart with Utf8JsonWriter. The shape is chart metadata, optional
    /// layout, xAxisIsNumeric, then a "series" array in which each entry carries its layout, column
    /// names and dataPoints. FileMode.Create overwrites an existing file, and FileShare.None locks
    /// it while writing.
    /// </summary>
    private static String? WriteChartFile_JSON(ChartResult chartRes, String targetFile, NonCancelableFunctionTask<string>? task)
    {
        if (chartRes.DataObject is not ChartDataObject chartData)
            return null;

        try
        {
            using FileStream stream = new FileStream(targetFile, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.SequentialScan);
            using var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping});

            // Every WriteStart call must be matched by a WriteEnd call in the same nesting. With
            // default options, Utf8JsonWriter throws InvalidOperationException on unbalanced or
            // misplaced writes.
            writer.WriteStartObject();

            // Chart Metadata
            writer.WriteString("chartName", chartRes.Name);
            writer.WriteString("functionName", chartRes.FunctionName);

            // Layout
            if (chartRes.Layout != null)
            {
                // The whole "layout" property is omitted, not written as null, when the chart has
                // no Layout; null text fields inside it become empty strings.
                writer.WritePropertyName("layout");
                writer.WriteStartObject();
                writer.WriteString("chartTitle", chartRes.Layout.ChartTitle ?? string.Empty);
                writer.WriteString("chartType", chartRes.Layout.ChartType.ToString());
                writer.WriteString("xAxisTitle", chartRes.Layout.XAxisTitle ?? string.Empty);
                writer.WriteString("yAxisTitle", chartRes.Layout.YAxisTitle ?? string.Empty);
                writer.WriteString("yAxisFormat", chartRes.Layout.YAxisFormat ?? string.Empty);
                writer.WriteBoolean("showLegend", chartRes.Layout.ShowLegend);
                writer.WriteString("legendTitle", chartRes.Layout.LegendTitle ?? string.Empty);
                writer.WriteEndObject();
            }

            // xAxisIsNumeric
            writer.WriteBoolean("xAxisIsNumeric", chartData.XAxisIsNumeric);

            // Series
            writer.WritePropertyName("series");
            writer.WriteStartArray();

            // All series are materialized up front so the total point count is known before
            // writing starts. That keeps the progress total fixed, at the price of holding every
            // point in memory.
            var allSeriesData = new Dictionary<string, object?>(chartData.DataSeries.Count);
            foreach (var kvp in chartData.DataSeries)
            {
                // Each series type has its own GetSeriesPoints, so each is matched separately.
                // Unknown series types and null point sequences store null and end up with an
                // empty dataPoints array. The calls pass int.MaxValue and CancellationToken.None,
                // so loading cannot be cancelled from here.
                allSeriesData[kvp.Key] = kvp.Value switch
                {
                    SingleValueColumnDataSeries svdc => svdc.GetSeriesPoints(chartRes.Project, chartData.Reference, int.MaxValue, null, CancellationToken.None)?.ToList(),
                    DoubleValueColumnDataSeries dvdc => dvdc.GetSeriesPoints(chartRes.Project, chartData.Reference, int.MaxValue, null, CancellationToken.None)?.ToList(),
                    FourValueColumnDataSeries fvdc => fvdc.GetSeriesPoints(chartRes.Project, chartData.Reference, int.MaxValue, null, CancellationToken.None)?.ToList(),
                    _ => null
                };
            }

            //Berechnen der totalCount werte über die Anzahl der Items in allen Series (da alle Series in einem Format die gleiche Anzahl an Punkten haben sollten)
            int totalCount = allSeriesData.Values.OfType<System.Collections.ICollection>().Sum(c => c.Count);
            // currCount runs across all series rather than per series. For example, with two
            // series of 100 points each, progress climbs from 1 to 200 against a total of 200.
            int currCount = 0;
            DateTime start = DateTime.Now;


            // This second pass walks the same dictionary again, in the same enumeration order, and
            // looks up each series' preloaded points by key.
            foreach (var kvp in chartData.DataSeries)
            {
                var seriesName = kvp.Key;
                var series = kvp.Value;

                writer.WriteStartObject();
                writer.WriteString("name", seriesName);

                // Layout-Daten aus chartRes.Layout falls vorhanden
                if (chartRes.Layout != null)
                {
                    // The layout is matched by the internal series key, not the display name. With
                    // duplicate names, FirstOrDefault takes the first; with no match, the display,
                    // color and visibility fields are simply left out.
                    var layout = chartRes.Layout.SeriesLayouts?
                        .FirstOrDefault(sl => sl.SeriesName == seriesName);

                    if (layout != null)
                    {
                        writer.WriteString("displayName", layout.SeriesDisplayName ?? seriesName);
                        writer.WriteString("seriesType", layout.SeriesType.ToString());

                        writer.WritePropertyName("color");
                        writer.WriteStartObject();
                        writer.WriteNumber("a", layout.SeriesColor.A);
                        writer.WriteNumber("r", layout.SeriesColor.R);
                        writer.WriteNumber("g", layout.SeriesColor.G);
                        writer.WriteNumber("b", layout.SeriesColor.B);
                        writer.WriteEndObject();

                        writer.WriteBoolean("showInLegend", layout.ShowInLegend);
                        writer.WriteBoolean("hidden", layout.Hidden);
                    }
                }

                // Datenpunkte je nach Serientyp
                switch (series)
                {
                    // Each case writes valueType and its own column-name fields, so a reader can
                    // tell from valueType which value properties the dataPoints carry.
                    case SingleValueColumnDataSeries svcds:
                        writer.WriteString("valueType", "SingleValue");
                        writer.WriteString("valueColumnName", svcds.ValueColumnName ?? string.Empty);

                        writer.WritePropertyName("labelColumnNames");
                        writer.WriteStartArray();
                        if (svcds.LabelColumnNames != null)
                        {
                            foreach (var label in svcds.LabelColumnNames)
                            {
                                writer.WriteStringValue(label);
                            }
                        }
                        writer.WriteEndArray();

                        writer.WritePropertyName("dataPoints");
                        writer.WriteStartArray();
                        // Points are written only if the stored object is exactly a
                        // List<SingleValueDataPoint>. For a null or differently typed result,
                        // dataPoints stays an empty array.
                        if (allSeriesData.GetValueOrDefault(seriesName) is List<SingleValueDataPoint> svdList)
                        {
                            foreach (var point in svdList)
                            {
                                writer.WriteStartObject();
                                // A missing value is written as an explicit JSON null, so every
                                // point object has the same keys.
                                if (point.Value1.HasValue)
                                    writer.WriteNumber("value", point.Value1.Value);
                                else
                                    writer.WriteNull("value");

                                writer.WritePropertyName("labels");
                                writer.WriteStartArray();
                                // Label values go through WriteJsonValue, so numbers and booleans
                                // keep their JSON types instead of becoming strings.
                                if (point.Label?.Values != null)
                                {
                                    foreach (var labelValue in point.Label.Values)
                                    {
                                        WriteJsonValue(writer, labelValue);
                                    }
                                }
                                writer.WriteEndArray();

                                writer.WriteEndObject();

                                currCount++;

                                // Progress is raised once per written point, with the same value
                                // passed as both the first and second argument.
                                task?.RaiseProgressEvent(currCount, currCount, totalCount, start);

                            }
                        }
                        writer.WriteEndArray();
                        break;

                    case DoubleValueColumnDataSeries dvcds:
                        writer.WriteString("valueType", "DoubleValue");
                        writer.WriteString("valueColumnName1", dvcds.ValueColumnName1 ?? string.Empty);
                        writer.WriteString("valueColumnName2", dvcds.ValueColumnName2 ?? string.Empty);

                        writer.WritePropertyName("labelColumnNames");
                        writer.WriteStartArray();
                        if (dvcds.LabelColumnNames != null)
                        {
                            foreach (var label in dvcds.LabelColumnNames)
                            {
                                writer.WriteStringValue(label);
                            }
                        }
                        writer.WriteEndArray();

                        writer.WritePropertyName("dataPoints");
                        writer.WriteStartArray();
                        // Same rule as the single-value case: only an exact
                        // List<DoubleValueDataPoint> yields points, with value1 and value2 each
                        // written as a number or null.
                        if (allSeriesData.GetValueOrDefault(seriesName) is List<DoubleValueDataPoint> dvdList)
                        {
                            foreach (var point in dvdList)
                            {
                                writer.WriteStartObject();
                                if (point.Value1.HasValue)
                                    writer.WriteNumber("value1", point.Value1.Value);
                                else
                                    writer.WriteNull("value1");

                                if (point.Value2.HasValue)
                                    writer.WriteNumber("value2", point.Value2.Value);
                                else
                                    writer.WriteNull("value2");

                                writer.WritePropertyName("labels");
                                writer.WriteStartArray();
                                if (point.Label?.Values != null)
                                {
                                    foreach (var labelValue in point.Label.Values)
                                    {
                                        WriteJsonValue(writer, labelValue);
                                    }
                                }
                                writer.WriteEndArray();

                                writer.WriteEndObject();

                                currCount++;

                                task?.RaiseProgressEvent(currCount, currCount, totalCount, start);
                            }
                        }
                        writer.WriteEndArray();
                        break;

                    case FourValueColumnDataSeries fvcds:
                        writer.WriteString("valueType", "FourValue");
                        writer.WriteString("valueColumnName1", fvcds.ValueColumnName1 ?? string.Empty);
                        writer.WriteString("valueColumnName2", fvcds.ValueColumnName2 ?? string.Empty);
                        writer.WriteString("valueColumnName3", fvcds.ValueColumnName3 ?? string.Empty);
                        writer.WriteString("valueColumnName4", fvcds.ValueColumnName4 ?? string.Empty);

                        writer.WritePropertyName("labelColumnNames");
                        writer.WriteStartArray();
                        if (fvcds.LabelColumnNames != null)
                        {
                            foreach (var label in fvcds.LabelColumnNames)
                            {
                                writer.WriteStringValue(label);
                            }
                        }
                        writer.WriteEndArray();

                        writer.WritePropertyName("dataPoints");
                        writer.WriteStartArray();
                        // Only an exact List<FourValueDataPoint> yields points; all four values
                        // are always present as keys, null when missing.
                        if (allSeriesData.GetValueOrDefault(seriesName) is List<FourValueDataPoint> fvdList)
                        {
                            foreach (var point in fvdList)
                            {
                                writer.WriteStartObject();
                                if (point.Value1.HasValue)
                                    writer.WriteNumber("value1", point.Value1.Value);
                                else
                                    writer.WriteNull("value1");

                                if (point.Value2.HasValue)
                                    writer.WriteNumber("value2", point.Value2.Value);
                                else
                                    writer.WriteNull("value2");

                                if (point.Value3.HasValue)
                                    writer.WriteNumber("value3", point.Value3.Value);
                                else
                                    writer.WriteNull("value3");

                                if (point.Value4.HasValue)
                                    writer.WriteNumber("value4", point.Value4.Value);
                                else
                                    writer.WriteNull("value4");

                                writer.WritePropertyName("labels");
                                writer.WriteStartArray();
                                if (point.Label?.Values != null)
                                {
                                    foreach (var labelValue in point.Label.Values)
                                    {
                                        WriteJsonValue(writer, labelValue);
                                    }
                                }
                                writer.WriteEndArray();

                                writer.WriteEndObject();

                                currCount++;

                                task?.RaiseProgressEvent(currCount, currCount, totalCount, start);
                            }
                        }
                        writer.WriteEndArray();
                        break;
                }


                // Series of an unknown type still get an object with their name and layout fields,
                // just without valueType or dataPoints.
                writer.WriteEndObject();
            }

            writer.WriteEndArray();
            writer.WriteEndObject();

            // The returned path is handed back to WriteExportFile, which checks it exists before
            // zipping.
            return targetFile;

        }
        catch (Exception ex)
        {
            // Wraps with a message naming JSON export and keeps the cause as InnerException,
            // matching the CSV wrapper.
            throw new Exception($"Fehler beim Exportieren des Charts nach JSON: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Writes one semicolon-separated row per point index, with a header row first. The row count
    /// comes from the first series that has a list of points. Series with more points than that are
    /// cut off, and shorter series leave empty cells. For example, if the first series has 3 points
    /// and the second has 5, three rows are written and points 4 and 5 of the second series are
    /// dropped.
    /// </summary>
    private static void WriteChartDataToCSV(ChartResult chartRes, ChartDataObject chartData, string csvFilePath, NonCancelableFunctionTask<string>? task)
    {
        // Alle Serienpunkte laden
        var seriesDataList = new List<(string Key, BaseDataSeries Series, object? Data)>();

        // Order matters: seriesDataList keeps the dictionary's enumeration order, and both header
        // and rows rely on that same order to line columns up.
        var seriesDataLoad = chartData.DataSeries.ToList();

        foreach (var kvp in seriesDataLoad)
        {
            var layout = chartRes.Layout?.SeriesLayouts?.FirstOrDefault(sl => sl.SeriesName == kvp.Key);
            var displayName = layout?.SeriesDisplayName ?? kvp.Key;

            object? data = kvp.Value switch
            {
                SingleValueColumnDataSeries svdc => svdc.GetSeriesPoints(chartRes.Project, chartData.Reference, int.MaxValue, null, CancellationToken.None)?.ToList(),
                DoubleValueColumnDataSeries dvdc => dvdc.GetSeriesPoints(chartRes.Project, chartData.Reference, int.MaxValue, null, CancellationToken.None)?.ToList(),
                FourValueColumnDataSeries fvdc => fvdc.GetSeriesPoints(chartRes.Project, chartData.Reference, int.MaxValue, null, CancellationToken.None)?.ToList(),
                _ => null
            };

            // The display name from a matching series layout replaces the key here, so CSV headers
            // show display names while the JSON export keeps both.
            seriesDataList.Add((displayName, kvp.Value, data));
        }

        // Passing false overwrites any existing file. Encoding.UTF8 makes StreamWriter write a
        // byte-order mark at the start of the file.
        using var writer = new StreamWriter(csvFilePath, false, System.Text.Encoding.UTF8);

        var lineBuilder = new StringBuilder();
        // The first header cell is "Index", but each row's first cell holds the first label of the
        // first series' point at that index.
        lineBuilder.Append("Index");

        foreach (var (name, series, _) in seriesDataList)
        {
            // Attribute mit Punkt (.) als Dezimal- und Semikolon (;) als Trennzeichen
            if (series is SingleValueColumnDataSeries)
            {
                lineBuilder.Append(';').Append(name);
            }
            else if (series is DoubleValueColumnDataSeries)
            {
                // A series named "Temp" produces header cells "Temp_Min" and "Temp_Max", so each
                // double-value series spans two columns and each four-value series four. Unknown
                // series types add no header cells.
                lineBuilder.Append(';').Append(name).Append("_Min;").Append(name).Append("_Max");
            }
            else if (series is FourValueColumnDataSeries)
            {
                lineBuilder.Append(';').Append(name).Append("_Min;").Append(name).Append("_Max;").Append(name).Append("_Open;").Append(name).Append("_Close");
            }
        }

        writer.WriteLine(lineBuilder);

        // totalCount stays 0 when no series has a list, in which case only the header row is
        // written.
        int totalCount = 0;
        foreach (var (key, series, data) in seriesDataList)
        {
            if (data is System.Collections.IList list)
            {
                // Only the first list found sets the row count; the break stops the search there.
                totalCount = list.Count;
                break;
            }
        }


        var currCount = 0;
        DateTime start = DateTime.Now;
        // Determine number of data rows based on first series that has data
        for (int i = 0; i < totalCount; i++)
{
    // The header's StringBuilder is reused for each row and cleared first.
    lineBuilder.Clear();

    // Erste Spalte: Label der ersten Series mit Data
    if (seriesDataList.Count > 0)
    {
        // The label comes only from seriesDataList[0]. If that first series has no list or is
        // shorter than i, the first cell stays empty even when later series have points.
        if (seriesDataList[0].Data is System.Collections.IList firstList && i < firstList.Count)
        {
            lineBuilder.Append(EscapeCSVString(GetPointLabel(firstList[i] as BaseDataPoint)));
        }
    }

    // Spaltenwerte pro Serie
    foreach (var (_, series, data) in seriesDataList)
    {
        // Separators are appended only when the loaded data is the expected list type. For a
        // series whose data is null, nothing is written, not even the semicolons.
        switch (series)
        {
            case SingleValueColumnDataSeries _:
                if (data is List<SingleValueDataPoint> svList)
                {
                    lineBuilder.Append(';');
                    // Inside the switch, continue moves to the next series in the foreach,
                    // skipping the break. The separator was already appended, so the cell is just
                    // left empty.
                    if (i >= svList.Count || !svList[i].Value1.HasValue) continue;
                    lineBuilder.Append(svList[i].Value1.Value.ToString("G", CultureInfo.InvariantCulture));
                }
                break;

            case DoubleValueColumnDataSeries:
                if (data is List<DoubleValueDataPoint> dvList)
                {
                    // Values are formatted with "G" and the invariant culture, so decimals always
                    // use '.' and never clash with the ';' separator. Missing values leave empty
                    // cells.
                    lineBuilder.Append(';');
                    if (i < dvList.Count)
                    {
                        var p = dvList[i];
                        if (p.Value1.HasValue)
                            lineBuilder.Append(p.Value1.Value.ToString("G", CultureInfo.InvariantCulture));
                        lineBuilder.Append(';');
                        if (p.Value2.HasValue)
                            lineBuilder.Append(p.Value2.Value.ToString("G", CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        // Together with the separator appended above, this yields the two empty
                        // cells a double-value series needs when it has no point at this index.
                        lineBuilder.Append(';');
                    }
                }
                break;

            case FourValueColumnDataSeries:
                if (data is List<FourValueDataPoint> fvList)
                {
                    lineBuilder.Append(';');
                    if (i < fvList.Count)
                    {
                        var p = fvList[i];
                        if (p.Value1.HasValue)
                            lineBuilder.Append(p.Value1.Value.ToString("G", CultureInfo.InvariantCulture));
                        lineBuilder.Append(';');
                        if (p.Value2.HasValue)
                            lineBuilder.Append(p.Value2.Value.ToString("G", CultureInfo.InvariantCulture));
                        lineBuilder.Append(';');
                        if (p.Value3.HasValue)
                            lineBuilder.Append(p.Value3.Value.ToString("G", CultureInfo.InvariantCulture));
                        lineBuilder.Append(';');
                        if (p.Value4.HasValue)
                            lineBuilder.Append(p.Value4.Value.ToString("G", CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        // Combined with the leading separator, this yields the four empty cells of
                        // a four-value series without a point at this index.
                        lineBuilder.Append(";;;");
                    }
                }
                break;
        }
    }

    // WriteLine(StringBuilder) writes the builder's current content followed by a newline.
    writer.WriteLine(lineBuilder);

    // Arguments evaluate left to right, so ++currCount increments first and both the first and
    // second arguments carry the new value. For example, on row 1 the call gets (1, 1, totalCount,
    // start).
    task?.RaiseProgressEvent(++currCount, currCount, totalCount, start);
}
    }

    /// <summary>
    /// Uses only the first label value; any further label values of a point are ignored in CSV. A
    /// null point, missing labels or a null first value give an empty string.
    /// </summary>
    private static string GetPointLabel(BaseDataPoint? point)
    {
        if (point?.Label?.Values != null && point.Label.Values.Count > 0)
        {
            var firstValue = point.Label.Values[0];
            return firstValue?.ToString() ?? "";
        }

        return "";
    }

    /// <summary>
    /// Semicolons, double quotes, CR and LF all trigger quoting, since any of them would otherwise
    /// break a cell or a row. Null and empty inputs return an empty string.
    /// </summary>
    internal static string EscapeCSVString(string input)
    {
        if (string.IsNullOrEmpty(input))
            return string.Empty;

        // CSV-Escaping: Strings mit Semikolon oder Anführungszeichen in Anführungszeichen packen
        if (input.Contains(";") || input.Contains("\"") || input.Contains("\n") || input.Contains("\r"))
        {
            // Embedded quotes are doubled inside the surrounding quotes. For example, a"b;c
            // becomes "a""b;c".
            return "\"" + input.Replace("\"", "\"\"") + "\"";
        }

        return input;
    }

    /// <summary>
    /// Maps a label value to its JSON form; null and DBNull both become JSON null. Types not listed
    /// here, including other numeric types such as short or byte, fall through to ToString and are
    /// written as strings.
    /// </summary>
    private static void WriteJsonValue(Utf8JsonWriter writer, object? value)
    {
        if (value == null || value is DBNull)
        {
            writer.WriteNullValue();
        }
        else if (value is string stringValue)
        {
            writer.WriteStringValue(stringValue);
        }
        else if (value is int intValue)
        {
            writer.WriteNumberValue(intValue);
        }
        else if (value is long longValue)
        {
            writer.WriteNumberValue(longValue);
        }
        else if (value is decimal decimalValue)
        {
            writer.WriteNumberValue(decimalValue);
        }
        else if (value is double doubleValue)
        {
            writer.WriteNumberValue(doubleValue);
        }
        else if (value is float floatValue)
        {
            writer.WriteNumberValue(floatValue);
        }
        else if (value is bool boolValue)
        {
            writer.WriteBooleanValue(boolValue);
        }
        else if (value is DateTime dateTimeValue)
        {
            // The "o" round-trip format writes an ISO 8601 string that includes the fractional
            // seconds and the DateTime's kind information.
            writer.WriteStringValue(dateTimeValue.ToString("o"));
        }
        else
        {
            // value is known to be non-null here, so ToString is called directly; a null result
            // from ToString would be written as JSON null.
            writer.WriteStringValue(value.ToString());
        }
    }
}
