/*
 * Writes a chart data container to a CSV file, handing the formatting to CsvWriter together with
 * the given CsvImportOptions, progress reporter and cancellation token. The async variant runs the
 * same synchronous export on the thread pool.
 */
using System;
using System.Threading.Tasks;
using lanvaRix.Data;
using lanvaRix.Engine.Import;

namespace lanvaRix.Engine {
    /// <summary>
    /// Exports a <see cref="ChartDataContainer"/> as a CSV file.
    /// </summary>
    public static class CsvDataExporter {
        #region Exportieren

        public static void Export(ChartDataContainer container, string filePath, CsvImportOptions options,
                                   IProgress<int>? progress = null, CancellationToken ct = default) {
            // File.Create overwrites an existing file. The stream is disposed when Export returns
            // or throws.
            using var stream = File.Create(filePath);
            Import.CsvWriter.Write(container, stream, options, progress, ct);
        }

        /// <summary>
        /// The token is passed both to Task.Run and to Export, so cancellation can stop the task
        /// before it starts or while it is writing.
        /// </summary>
        public static Task ExportAsync(ChartDataContainer container, string filePath, CsvImportOptions options,
                                        IProgress<int>? progress = null, CancellationToken ct = default) =>
            Task.Run(() => Export(container, filePath, options, progress, ct), ct);
        #endregion
    }
}
