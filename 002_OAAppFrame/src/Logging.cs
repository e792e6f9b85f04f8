using System.IO;
using System.Runtime.CompilerServices;
using NLog;

namespace OAAppFrame
{
    /// <summary>
    /// Method enter/leave trace: each call writes one Trace line to the "OA" logger, and only while
    /// ActivateMethodTrace is set.
    /// </summary>
    public static class Logging
    {
        private static readonly Logger _Logger = LogManager.GetLogger("OA");

        public static bool ActivateMethodTrace = false;

        public static void TraceEnterMethods([CallerMemberName] string member = "", [CallerFilePath] string file = "")
        {
            if (ActivateMethodTrace)
            {
                _Logger.Trace("Enter {0}.{1}", Path.GetFileNameWithoutExtension(file), member);
            }
        }

        public static void TraceLeaveMethods([CallerMemberName] string member = "", [CallerFilePath] string file = "")
        {
            if (ActivateMethodTrace)
            {
                _Logger.Trace("Leave {0}.{1}", Path.GetFileNameWithoutExtension(file), member);
            }
        }
    }
}
