using System;
using System.IO;
using System.Xml.Serialization;

namespace OAAppFrame.Settings
{
    /// <summary>
    /// XML serialized settings of the user, stored as UserConfig_v1_5.xml in the user directory.
    /// Empty language and feature files are filled from the system defaults at start.
    /// </summary>
    [Serializable]
    public class UserSettings
    {
        //Basic user settings
        public string LanguageFile = "";
        public string FeatureFile = "";

        /// <summary>
        /// The vendor key file of the developer; empty when no key is loaded.
        /// </summary>
        public string DeveloperVendorKeyFilename = "";

        /// <summary>
        /// Switches the method enter/leave trace and the trace level of the log on.
        /// </summary>
        public bool ActivateTraceLog = false;

        //System settings overrides (only applied when EnableSystemSettingsOverride is set)
        public bool EnableSystemSettingsOverride = false;
        public bool OverrideEnableWebfeatures = true;
        public bool OverrideAutoInstallAppsOnStartup = false;
        public bool OverrideAutoUpdateAppsOnStartup = false;
        public bool OverrideEnableInitialProjectRoot = false;
        public string OverrideInitialProjectRootDir = "";
        public bool OverrideEnableCustomDatabaseRoot = false;
        public string OverrideCustomDatabaseRootDir = "";

        //Table search
        public int TableSearchMaxDataRows = 100000;
        public int TableSearchFetchRowPageSize = 10000;

        //Tree
        public int NodeDepthMuliplier = 10;

        //Database sort and string compare
        public int StringSortDefaultSliceLength = 100000;
        public int MergeSortMaxMemoryInGB = 2;
        public string StringCompareCultureName = "";
        public bool StringCompareOptionIgnoreCase = false;
        public bool StringCompareOptionIgnoreSymbols = false;
        public bool StringCompareOptionIgnoreNonSpace = false;
        public bool StringCompareOptionStringSort = false;

        #region Resolved directory properties
        /// <summary>
        /// Expanded like the Resolved paths of SystemSettings (environment variables, backslashes,
        /// absolute, no trailing separator), so both compare equal for the same folder.
        /// </summary>
        public string ResolvedInitialProjectRootDir { get { return ExpandAndReplace(OverrideInitialProjectRootDir); } }
        public string ResolvedCustomDatabaseRootDir { get { return ExpandAndReplace(OverrideCustomDatabaseRootDir); } }
        #endregion

        private static string ExpandAndReplace(string input)
        {
            if (string.IsNullOrWhiteSpace(input) == false)
            {
                return Path.GetFullPath(SystemSettings.ExpandEnvVarsXPlat(input).Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }
            // Blank input is returned unchanged.
            return input;
        }
    }
}
