/*
 * Serializes a list of export setups into an indented UTF-8 JSON catalogue. The header holds the
 * project name from the save-file name, the path, the creation time and a count. It is followed by
 * an "exportResults" array with one object per non-null setup. Each object combines the setup's
 * configuration, whether the project currently resolves its result, the resolved target path and
 * what an export left behind: the written file, plus table dimensions and headers, text Length and
 * RowCount, chart size or a file path. With a null project, the result-dependent fields come out
 * null or false.
 */
using ApplicationLogic.DataObjects.Results;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// The JSON report (catalogue) of a project's export result setups: one entry per setup with
    /// its kind, extension, target and, after an export, the written file and what the writer
    /// recorded (table dimensions and headers, text length and rows, export error).
    /// </summary>
    public class ProjectResultExportSetupJSONReporter
    {
        /// <summary>
        /// Held by reference, so changes made to the list after construction show up in the next
        /// report.
        /// </summary>
        private readonly List<ProjectResultExportSetupBase> _setups;
        private readonly Project _project;

        public ProjectResultExportSetupJSONReporter(List<ProjectResultExportSetupBase> setups, Project project)
        {
            _setups = setups;
            _project = project;
        }

        public string GetJSONReport()
        {
            // The inner using disposes (and so flushes) the writer before ToArray reads the
            // buffer; reading earlier would miss buffered output.
            using var stream = new MemoryStream();
            // Relaxed escaping leaves non-ASCII text and characters such as < and > as written, so
            // names and paths stay readable.
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                writer.WriteStartObject();
                writer.WriteString("project", _project?.ProjectSaveFilePath != null ? Path.GetFileNameWithoutExtension(_project.ProjectSaveFilePath) : null);
                writer.WriteString("projectFile", _project?.ProjectSaveFilePath);
                writer.WriteString("created", DateTime.Now.ToString("o"));
                // Counts null entries too, while the array skips them, so count can exceed the
                // number of array objects.
                writer.WriteNumber("count", _setups?.Count ?? 0);

                writer.WritePropertyName("exportResults");
                writer.WriteStartArray();
                foreach (ProjectResultExportSetupBase setup in _setups ?? new List<ProjectResultExportSetupBase>())
                {
                    if (setup == null)
                    {
                        continue;
                    }
                    // The result is only looked up when a project is present. It drives
                    // resultAvailable and targetPath.
                    BaseResult result = _project != null ? setup.ResultReference?.GetCorrespondingResult(_project) : null;

                    writer.WriteStartObject();
                    // Removes ";", the separator ItemReference.ToString puts between node and
                    // item, and falls back to "unknown".
                    writer.WriteString("name", setup.ResultReference?.ItemID?.Replace(";", "") ?? "unknown");
                    writer.WriteString("displayName", _project != null ? setup.GetDisplayName(_project) : null);
                    writer.WriteString("reference", setup.ResultReference?.ToString());
                    writer.WriteString("sourceType", GetSourceType(setup));
                    // Only table and chart setups have an export type; other kinds omit the
                    // property.
                    switch (setup)
                    {
                        case ProjectResultExportSetupTable tableSetup:
                            writer.WriteString("exportType", tableSetup.Type.ToString());
                            break;
                        case ProjectResultExportSetupChart chartSetup:
                            writer.WriteString("exportType", chartSetup.Type.ToString());
                            break;
                    }
                    writer.WriteString("extension", setup.GetExtension());
                    writer.WriteBoolean("compressAfterExport", setup.CompressAfterExport);
                    writer.WriteString("description", setup.Description);
                    writer.WriteString("lastModifiedUser", setup.LastModified_User);
                    // DateTime.MinValue marks a setup that was never modified and is written as
                    // null.
                    writer.WriteString("lastModified", setup.LastModified_TimeStamp == DateTime.MinValue ? null : setup.LastModified_TimeStamp.ToString("o"));
                    writer.WriteBoolean("resultAvailable", result != null);
                    writer.WriteString("targetPath", result != null ? setup.GetResolvedTargetFilePath(_project, result) : null);
                    writer.WriteBoolean("exportError", setup.ExportError);

                    // With no written file, the path and timestamp are null and the size is 0.
                    FileInfo written = setup.GetWrittenFileInfo();
                    writer.WriteString("fileWrittenPath", written?.FullName);
                    writer.WriteNumber("fileWrittenSize", written != null ? written.Length : 0L);
                    writer.WriteString("fileWrittenTimestamp", written?.LastWriteTime.ToString("o"));

                    // Kind-specific fields. A table with null Headers still gets an empty
                    // "headers" array.
                    switch (setup)
                    {
                        case ProjectResultExportSetupTable tableSetup:
                            writer.WriteNumber("dimensionCols", tableSetup.DimensionCols);
                            writer.WriteNumber("dimensionRows", tableSetup.DimensionRows);
                            writer.WritePropertyName("headers");
                            writer.WriteStartArray();
                            foreach (string header in tableSetup.Headers ?? new List<string>())
                            {
                                writer.WriteStringValue(header);
                            }
                            writer.WriteEndArray();
                            break;
                        // These values are the ones the text writer stored on the setup when it
                        // wrote the file.
                        case ProjectResultExportSetupText textSetup:
                            writer.WriteNumber("length", textSetup.Length);
                            writer.WriteNumber("rowCount", textSetup.RowCount);
                            break;
                        case ProjectResultExportSetupChart chartSetup:
                            writer.WriteString("size", chartSetup.Size.ToString());
                            break;
                        case ProjectResultExportSetupFile fileSetup:
                            writer.WriteString("filePath", fileSetup.FilePath);
                            break;
                    }
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            // Decodes the UTF-8 bytes the writer produced back into a string.
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>The kind of setup, named as the command line's result listing names it.</summary>
        private static string GetSourceType(ProjectResultExportSetupBase setup)
        {
            // The first matching case wins; a setup of no listed kind gets an empty string.
            switch (setup)
            {
                case ProjectResultExportSetupText: return "Text";
                case ProjectResultExportSetupChart: return "Chart";
                case ProjectResultExportSetupTable: return "Table";
                case ProjectResultExportSetupFile: return "File";
                default: return string.Empty;
            }
        }
    }
}
