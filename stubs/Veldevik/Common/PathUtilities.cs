// Stand-in for Veldevik.Common.PathUtilities of the commercial Veldevik code editor (not available here):
// only the member the script editor control (008) uses.
namespace Veldevik.Common
{
    public static class PathUtilities
    {
        /// <summary>Size of a file in bytes; false if it cannot be read.</summary>
        public static bool TryGetFileSize(string fileName, out long size)
        {
            try
            {
                size = new FileInfo(fileName).Length;
                return true;
            }
            catch (Exception)
            {
                size = 0;
                return false;
            }
        }
    }
}
