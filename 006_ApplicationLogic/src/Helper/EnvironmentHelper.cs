/*
 * Reports the operating system through the OperatingSystem checks, maps it to an OSPlatform value
 * and, together with RuntimeInformation, to three strings for display.
 */
using System;
using System.Runtime.InteropServices;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// The operating system the program runs on.
    /// </summary>
    public static class EnvironmentHelper
    {
        public static bool IsOSPlatform_Windows => OperatingSystem.IsWindows();
        public static bool IsOSPlatform_Linux => OperatingSystem.IsLinux();
        public static bool IsOSPlatform_OSX => OperatingSystem.IsMacOS();
        public static bool IsOSPlatform_FreeBSD => OperatingSystem.IsFreeBSD();

        /// <summary>
        /// The checks run in this order and the first match wins; a system that none of the four
        /// checks matches gets a platform named UNKNOWN.
        /// </summary>
        public static OSPlatform GetOSPlatform()
        {
            if (IsOSPlatform_Windows) { return OSPlatform.Windows; }
            if (IsOSPlatform_Linux) { return OSPlatform.Linux; }
            if (IsOSPlatform_OSX) { return OSPlatform.OSX; }
            if (IsOSPlatform_FreeBSD) { return OSPlatform.FreeBSD; }
            return OSPlatform.Create("UNKNOWN");
        }

        /// <summary>Platform, OS description and framework description.</summary>
        public static Tuple<string, string, string> GetCurrentOSPlatformFrameworkInfo()
        {
            // Item1 is the platform name from GetOSPlatform; Item2 and Item3 are the runtime's OS
            // and framework descriptions.
            return Tuple.Create(GetOSPlatform().ToString(), RuntimeInformation.OSDescription, RuntimeInformation.FrameworkDescription);
        }
    }
}
