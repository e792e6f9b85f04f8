/*
 * Serializable snapshot of an app's version, global ID and minimum required application version,
 * either copied from a BaseApp or set through properties.
 */
using System;

namespace ApplicationLogic.Apps
{
    /// <summary>
    /// Stellt die Comparable-Metadata gebundene an die AppInstanz bereit
    /// </summary>
    [Serializable]
    public class AppMetadata
    {
        /// <summary>
        /// Number format : Major.Minor
        /// </summary>
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }

        /// <summary>
        /// Built on each read rather than stored, so MajorVersion 2 and MinorVersion 5 give "2.5".
        /// </summary>
        public string VersionString { get => $"{MajorVersion}.{MinorVersion}"; } 

        public string GlobalID { get; set; }

        public string MinRequiredApplicationVersion { get; set; }

        public AppMetadata()
        {
        }

        /// <summary>
        /// Copies the four values once, so later changes to app's properties do not show here.
        /// </summary>
        public AppMetadata(BaseApp app)
        {
            this.MajorVersion = app.MajorVersion;
            this.MinorVersion = app.MinorVersion;
            this.GlobalID = app.GlobalID;
            this.MinRequiredApplicationVersion = app.MinRequiredApplicationVersion;
        }
    }
}
