using System;
using System.IO;

namespace OAAppFrame.Handlers
{
    /// <summary>
    /// Common values of the application frame.
    /// </summary>
    public static class Handler
    {
        /// <summary>
        /// The folder the program was started from, without a trailing separator.
        /// </summary>
        public static string ApplicationStartupDir
        {
            get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
        }
    }
}
