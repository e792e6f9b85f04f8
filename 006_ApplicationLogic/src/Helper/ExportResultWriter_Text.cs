using ApplicationLogic.DataObjects.Results;
using System;
using System.IO;
using System.Text;

namespace ApplicationLogic.Helper
{
    public static class ExportResultWriter_Text
    {
        /// <summary>
        /// Writes the text (UTF-8) to the target file and returns the path written, or the archive
        /// when CompressAfterExport is set. A ".zip" target is handled as the chart writer does: the
        /// old archive is removed and the entry gets the bare name. Length and RowCount of the setup
        /// are filled for the export catalogue.
        /// </summary>
        public static string WriteTextFile(TextResult textResult, ProjectResultExportSetupText setup, string targetFile, string content)
        {
            if (targetFile != null && targetFile.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                if (File.Exists(targetFile))
                {
                    File.Delete(targetFile);
                }
                targetFile = targetFile.Substring(0, targetFile.LastIndexOf(".zip", StringComparison.OrdinalIgnoreCase));
            }

            content ??= string.Empty;
            string validFilePath = setup.CompressAfterExport ? Path.GetTempFileName() : targetFile;
            File.WriteAllText(validFilePath, content, Encoding.UTF8);

            setup.Length = content.Length;
            // A closing line break ends the last row and starts none.
            setup.RowCount = content.Length == 0 ? 0 : content.TrimEnd('\n').Split('\n').Length;

            string written = validFilePath;
            if (setup.CompressAfterExport)
            {
                written = FileHelper.CreateZipFile(targetFile + ".zip", (validFilePath, Path.GetFileName(targetFile)));
                try
                {
                    File.Delete(validFilePath);
                }
                catch { }
            }
            return written;
        }
    }
}
