using System.IO;

namespace OAAppFrame.Common
{
    public static class IOHelper
    {
        /// <summary>
        /// Copies a folder with all its files and subfolders into the target folder, creating it
        /// when missing. Without overwrite an existing target file makes the copy fail.
        /// </summary>
        public static void CopyDirectory(string sourceDir, string targetDir, bool overwrite)
        {
            var source = new DirectoryInfo(sourceDir);
            if (!source.Exists)
            {
                throw new DirectoryNotFoundException("Source directory not found: " + sourceDir);
            }
            Directory.CreateDirectory(targetDir);
            foreach (FileInfo file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(targetDir, file.Name), overwrite);
            }
            foreach (DirectoryInfo subDir in source.GetDirectories())
            {
                CopyDirectory(subDir.FullName, Path.Combine(targetDir, subDir.Name), overwrite);
            }
        }
    }
}
