/*
 * Holds a per-thread development stage and the enumeration of stages. The vendor key property is
 * marked obsolete as an error, so any use fails to compile, and reflective access throws
 * NotSupportedException.
 */
using System;

namespace OAAppFrame.Customizing
{
    public class DLLCustomPart
    {
        /// <summary>
        /// Each thread has its own copy, and it starts at the enum default 0, which is eAlpha,
        /// until that thread assigns it.
        /// </summary>
        [ThreadStatic]
        public static DevelopmentStages DevelopmentStage;

        /// <summary>
        /// No longer supported; licenses are verified through OAAppFrame.Licensing.VendorKeyRegistry.
        /// </summary>
        [Obsolete("Not supported anymore: licenses are verified through OAAppFrame.Licensing.VendorKeyRegistry.", true)]
        public static string PublicVendorKey => throw new NotSupportedException("DLLCustomPart.PublicVendorKey is not supported anymore: licenses are verified through OAAppFrame.Licensing.VendorKeyRegistry.");

        /// <summary>
        /// eRelease is 99 rather than 3, so numeric comparisons still rank a release above every
        /// earlier stage.
        /// </summary>
        public enum DevelopmentStages
        {
            // Alpha
            eAlpha = 0,
            // Beta
            eBeta = 1,
            // Pre-release
            eReleaseCandidate = 2,
            // Release
            eRelease = 99
        }
    }

}
