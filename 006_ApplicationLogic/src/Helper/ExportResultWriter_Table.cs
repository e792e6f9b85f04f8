/*
 * Exports a table result to a file. It resolves the table from the project's database, builds
 * display headers from the column layouts and records them and the table's size on the setup. It
 * then dispatches on setup.Type to a CSV or JSON writer, which streams rows through a column
 * connector and reports progress on the task, or moves a database backup file into place. With
 * CompressAfterExport set, the file is written to a temporary path and then packed into a zip
 * beside the target.
 */
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace ApplicationLogic.Helper
{
    public static class ExportResultWriter_Table
    {
        /// <summary>
        /// Writes the table (CSV, JSON or the table's .oabk backup, zipped on demand) and returns the
        /// path written, or the archive when CompressAfterExport is set. A ".zip" target is handled
        /// as the chart writer does. Headers and dimensions of the setup are filled for the export
        /// catalogue. Returns null when the result names no table of the project's database.
        /// </summary>
        public static string WriteExportFile(TableReferenceResult tableResult, AppNodeHandler appNode, Project project, BaseResultResultExportWrapper exportWrapper, ProjectResultExportSetupTable setup, string targetFile, BaseNonCancelableTask task)
        {
            // A null result, a blank table name or a table missing from the database gives null
            // before anything is written.
            if (string.IsNullOrWhiteSpace(tableResult?.TableName) || !project.Database.TableExists(tableResult.TableName))
            {
                return null;
            }
            DatabaseWrapper.Table table = project.Database.GetTable(tableResult.TableName);

            // A ".zip" target has any existing archive deleted and is cut back to its base path,
            // so "out.csv.zip" becomes "out.csv". Without CompressAfterExport the file is then
            // written to that base path and not zipped.
            if (targetFile != null && targetFile.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                if (File.Exists(targetFile))
                {
                    File.Delete(targetFile);
                }
                targetFile = targetFile.Substring(0, targetFile.LastIndexOf(".zip", StringComparison.OrdinalIgnoreCase));
            }

            List<string> columnNames = table.GetColumnNames();
            List<string> headers = new List<string>();
            foreach (string columnName in columnNames)
            {
                // The result's own layout is asked first; the app node's layout is used only when
                // that finds nothing and the node has an App.
                ColumnLayoutDataObject layout = tableResult.Layout?.GetColumnLayout(columnName) ?? (appNode?.App != null ? appNode.GetColumnLayout(columnName) : null);
                // A set display name is trimmed, so "  Total " is written as "Total".
                headers.Add(layout != null && layout.HasColumnDisplayNameSet() ? layout.ColumnDisplayName.Trim() : columnName);
            }
            // The setup is changed here, before writing, so these values remain even if the export
            // fails later.
            setup.Headers = headers;
            setup.DimensionCols = columnNames.Count;
            setup.DimensionRows = table.GetRowCount();

            // GetTempFileName creates an empty temporary file, which the writers below overwrite.
            string validFilePath = setup.CompressAfterExport ? Path.GetTempFileName() : targetFile;
            string written = null;
            // A type outside these three leaves written null, so nothing is zipped and null is
            // returned.
            switch (setup.Type)
            {
                case ProjectResultExportSetupTableType.CSV:
                    written = WriteTableFile_CSV(table, columnNames, headers, validFilePath, task);
                    break;
                case ProjectResultExportSetupTableType.JSON:
                    written = WriteTableFile_JSON(tableResult, exportWrapper, table, columnNames, headers, validFilePath, task);
                    break;
                case ProjectResultExportSetupTableType.OATable:
                    // The database writes the backup into its own backup folder; it is moved to the
                    // target.
                    string backupFile = project.Database.BackupTable(table);
                    // Overwrite is allowed, so an existing target or temporary file is replaced.
                    File.Move(Path.Combine(project.Database.GetBackupLocation(), backupFile), validFilePath, true);
                    written = validFilePath;
                    break;
            }

            if (setup.CompressAfterExport && !string.IsNullOrWhiteSpace(written) && File.Exists(written))
            {
                // The zip entry is named after the target's file name; for example, target
                // "report.csv" gives the entry "report.csv" inside "report.csv.zip".
                string zipFilePath = FileHelper.CreateZipFile(targetFile + ".zip", (written, Path.GetFileName(targetFile)));
                try
                {
                    // Failing to delete the temporary file is ignored; the archive path is still
                    // returned.
                    File.Delete(written);
                }
                catch { }
                written = zipFilePath;
            }
            return written;
        }

        /// <summary>
        /// ';' separated with a header line, UTF-8 with byte order mark, invariant numbers and
        /// ISO dates, like the chart CSV.
        /// </summary>
        private static string WriteTableFile_CSV(DatabaseWrapper.Table table, List<string> columnNames, List<string> headers, string targetFile, BaseNonCancelableTask task)
        {
            using var writer = new StreamWriter(targetFile, false, Encoding.UTF8);
            // Header names go through the same CSV escaping as the values.
            writer.WriteLine(string.Join(";", headers.ConvertAll(ExportResultWriter_Chart.EscapeCSVString)));

            int total = table.GetRowCount();
            int count = 0;
            DateTime start = DateTime.Now;
            // A table without columns gets only the header line.
            if (columnNames.Count > 0)
            {
                // Disposing the connector calls FinishReading, so reading is closed even if
                // writing throws.
                using var connector = table.GetColumnConnector(columnNames);
                connector.StartReading();
                object[] row;
                var line = new StringBuilder();
                while ((row = connector.GetNextRow()) != null)
                {
                    line.Clear();
                    for (int i = 0; i < row.Length; i++)
                    {
                        if (i > 0)
                        {
                            line.Append(';');
                        }
                        // Values are formatted invariantly by FormatValue first, then escaped.
                        line.Append(ExportResultWriter_Chart.EscapeCSVString(FormatValue(row[i])));
                    }
                    writer.WriteLine(line);
                    // ++count is evaluated first, so both arguments carry the same number; the
                    // third row reports 3 and 3 out of total.
                    task?.RaiseProgressEvent(++count, count, total, start);
                }
            }
            return targetFile;
        }

        /// <summary>
        /// One object with the table's metadata, its columns and one object per row (column name to
        /// value).
        /// </summary>
        private static string WriteTableFile_JSON(TableReferenceResult tableResult, BaseResultResultExportWrapper exportWrapper, DatabaseWrapper.Table table, List<string> columnNames, List<string> headers, string targetFile, BaseNonCancelableTask task)
        {
            using FileStream stream = new FileStream(targetFile, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.SequentialScan);
            using var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

            writer.WriteStartObject();
            // The setup's display name is preferred; the result's name is used only when there is
            // no setup or it yields null.
            writer.WriteString("tableName", exportWrapper?.Setup?.GetDisplayName(exportWrapper.Project) ?? tableResult.Name);
            writer.WriteString("functionName", tableResult.FunctionName);
            writer.WriteNumber("rowCount", table.GetRowCount());

            List<Type> dataTypes = table.GetColumnDataTypes();
            writer.WritePropertyName("columns");
            writer.WriteStartArray();
            for (int i = 0; i < columnNames.Count; i++)
            {
                writer.WriteStartObject();
                writer.WriteString("name", columnNames[i]);
                writer.WriteString("displayName", headers[i]);
                // When there are fewer data types than columns, the dataType is written as JSON
                // null.
                writer.WriteString("dataType", i < dataTypes.Count ? dataTypes[i]?.Name : null);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();

            writer.WritePropertyName("rows");
            writer.WriteStartArray();
            int total = table.GetRowCount();
            int count = 0;
            DateTime start = DateTime.Now;
            if (columnNames.Count > 0)
            {
                using var connector = table.GetColumnConnector(columnNames);
                connector.StartReading();
                object[] row;
                while ((row = connector.GetNextRow()) != null)
                {
                    writer.WriteStartObject();
                    for (int i = 0; i < row.Length; i++)
                    {
                        // Row properties use the raw column names, not the display headers, so
                        // they match the "name" entries above.
                        writer.WritePropertyName(columnNames[i]);
                        WriteJsonValue(writer, row[i]);
                    }
                    writer.WriteEndObject();
                    task?.RaiseProgressEvent(++count, count, total, start);
                }
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
            return targetFile;
        }

        /// <summary>
        /// Formats invariantly for CSV and for JSON values that have no native form. null and
        /// DBNull become "", a DateTime becomes year-month-day and 24-hour time with a '.' decimal
        /// point, and other formattable values use the invariant culture.
        /// </summary>
        private static string FormatValue(object value)
        {
            switch (value)
            {
                case null:
                case DBNull:
                    return string.Empty;
                case DateTime dateTime:
                    return dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        private static void WriteJsonValue(Utf8JsonWriter writer, object value)
        {
            switch (value)
            {
                case null:
                case DBNull:
                    writer.WriteNullValue();
                    break;
                case string s:
                    writer.WriteStringValue(s);
                    break;
                case bool b:
                    writer.WriteBooleanValue(b);
                    break;
                case int i:
                    writer.WriteNumberValue(i);
                    break;
                case long l:
                    writer.WriteNumberValue(l);
                    break;
                case decimal m:
                    writer.WriteNumberValue(m);
                    break;
                // NaN and infinities aren't valid JSON numbers, so they fall to the default case
                // and are written as the strings "NaN" or "Infinity".
                case double d when double.IsFinite(d):
                    writer.WriteNumberValue(d);
                    break;
                case DateTime dt:
                    // The "o" format is the ISO 8601 round-trip form with fractional seconds and,
                    // where set, the time zone offset.
                    writer.WriteStringValue(dt.ToString("o"));
                    break;
                default:
                    // Any other type, such as float, short, Guid or TimeSpan, is written as a
                    // string from FormatValue; a float 1.5 becomes "1.5".
                    writer.WriteStringValue(FormatValue(value));
                    break;
            }
        }
    }
}
