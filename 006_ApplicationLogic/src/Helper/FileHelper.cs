using System.IO;
using System.IO.Compression;

namespace ApplicationLogic.Helper
{
    public static class FileHelper
    {
        /// <summary>
        /// Writes a new zip (an existing one is replaced) holding each source file under its entry
        /// name, and returns the zip's path.
        /// </summary>
        public static string CreateZipFile(string zipFilePath, params (string SourceFile, string EntryName)[] SourceTargetFileInfos)
        {
            if (File.Exists(zipFilePath))
            {
                File.Delete(zipFilePath);
            }
            using (ZipArchive zip = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
            {
                foreach ((string sourceFile, string entryName) in SourceTargetFileInfos)
                {
                    zip.CreateEntryFromFile(sourceFile, string.IsNullOrWhiteSpace(entryName) ? Path.GetFileName(sourceFile) : entryName, CompressionLevel.Optimal);
                }
            }
            return zipFilePath;
        }
    }
}
