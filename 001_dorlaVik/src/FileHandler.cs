/*
 * Reads and writes whole files, as UTF-8 strings or as raw bytes for signing. Both loaders check
 * File.Exists first and throw FileNotFoundException with a fixed message when the path is missing.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace dorlaVik
{
    class FileHandler
    {

        public FileHandler()
        {

        }

        protected internal static void SaveToFile(string psFilename, string psContent)
        {
            // false overwrites any existing file. With Encoding.UTF8, StreamWriter writes a byte
            // order mark before the content.
            StreamWriter os_File = new StreamWriter(psFilename, false, Encoding.UTF8);
            os_File.Write(psContent);
            os_File.Flush();
            os_File.Close();
        }

        protected internal static string LoadFileString(string psFilename)
        {
            if (!File.Exists(psFilename))
            {
                throw new FileNotFoundException("Error: Could not find file!");
            }

            // StreamReader detects and skips a byte order mark, so text saved by SaveToFile reads
            // back without it.
            StreamReader os_File = new StreamReader(psFilename, Encoding.UTF8);
            string ls_ret = os_File.ReadToEnd();
            os_File.Close();

            return ls_ret;
        }

        /// <summary>
        /// Supplies the bytes that FileSignatureFactory signs. File lengths are cast to int, so
        /// sizes are taken to fit in an int.
        /// </summary>
        protected internal static byte[] LoadFileByte(string psFilename)
        {
            if (!File.Exists(psFilename))
            {
                throw new FileNotFoundException("Error: Could not find file!");
            }

            FileStream os_File = new FileStream(psFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
            MemoryStream os_MemStream = new MemoryStream((int)os_File.Length);

            while (os_File.Read(os_MemStream.GetBuffer(), 0, (int)os_File.Length) > 0)
            {
                os_MemStream.Write(os_MemStream.GetBuffer(), 0, (int)os_File.Length);
            }

            os_File.Close();
            os_MemStream.Close();
            return os_MemStream.ToArray();
        }
    }
}
