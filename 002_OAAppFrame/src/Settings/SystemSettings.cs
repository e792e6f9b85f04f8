/*
 * Holds XML-serialized framework settings: path templates with environment variable placeholders,
 * feature switches, and white lists written as semicolon-separated text. Each Resolved* property
 * recomputes its path on every read through ExpandAndReplace. That call replaces {OAxAppVersion}
 * once SetMainAppVersion has run, expands environment variables, and returns an absolute path.
 * CheckDirectories and CheckWritePermissionForKeyDirectories work only on these resolved paths.
 * The write check also decides the effective custom database root exposed by
 * GetCustomDatabaseRootDir and may turn EnableCustomDatabaseRoot off. Culture white-list findings
 * go to the log at most once per process, through a static set shared by every instance.
 */
using OAAppFrame.GeneralTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using NLog;

namespace OAAppFrame.Settings
{
    /// <summary>
    /// Common XML serialized project settings.
    /// </summary>
    [Serializable]
    public class SystemSettings
    {
        //Directory settings
        public string UserDir = @"%AppData%\vendor\openAnalyzerX";
        public string DefaultDataDir = @"%AppData%\vendor\openAnalyzerX\Temp\Data"; //Auto Open and Auto Import

        public string ApplicationLicenseDir = @"%AppData%\vendor\openAnalyzerX\License\Application";
        public string TemplateLicenseDir = @"%AppData%\vendor\openAnalyzerX\License\Template";
        public string VendorCertificatesDir = @"%AppData%\vendor\openAnalyzerX\License\Certificates";

        public string TemplateDir = @"%ProgramData%\vendor\openAnalyzerX\Apps\Installed";
        public string TemplateDownloadDir = @"%ProgramData%\vendor\openAnalyzerX\Apps\Download";

        /// <summary>
        /// Relative entries like this resolve against the process's current directory when read
        /// through their Resolved* property.
        /// </summary>
        public string TestDataDir = @".\repository\Testdaten";
        public string ResourceTemplatesDir = @".\repository\ResourceTemplates";

        public string ProgramTemplateDir = @".\repository\apps";

        public string ApplicationTempDir = @"%AppData%\vendor\openAnalyzerX\Temp";
        public string ApplicationVersionFlagDir = @"%AppData%\vendor\openAnalyzerX\Temp\Ver";
        public string ApplicationBuildDir = @"%AppData%\vendor\openAnalyzerX\Temp\Build";

        public string ApplicationDownloadDir = @"%AppData%\vendor\openAnalyzerX\Downloads";

        public bool RegisterApplicationFileExtension = true;

        public string RepositorySubDir = @"repository";
        public string RepositoryPlaceholder = @"OAXRepository";

        public string GetUpdateBasePathURL = @"https://swupd.vendor.example/public/photon";
        public string DorvitecForumUrl = @"https://support.vendor.example";
        public string GetUpdateSubPathURL = @"/contentbroker/vendor/";

        public string CustomDatabaseRootDir = @"%AppData%\vendor\openAnalyzerX\Temp\Data";
        public string InitialProjectRootDir = @"%AppData%\vendor\openAnalyzerX\Projects";

        public string BackupDir = @"%AppData%\vendor\openAnalyzerX\Backup";

        //Basic user settings
        public string DefaultLanguageFile = "DE";
        public string DefaultFeatureFile = "User"; //pre-selected feature/bundle-name.


        /// <summary>
        /// When true, the write-permission check also covers the template install and download
        /// folders.
        /// </summary>
        public bool EnableWebfeatures = true;
        /// <summary>
        /// Laeuft Einstellung aus.
        /// </summary>
        [XmlIgnore]
        public bool WebfeaturesDisabledByProxyError = false;

        /// <summary>
        /// Auto update all applications available on the application website on startup.
        /// </summary>
        public bool AutoUpdateAppsOnStartup;

        /// <summary>
        /// Auto install new applications from the application website on startup.
        /// </summary>
        public bool AutoInstallAppsOnStartup;

        /// <summary>
        /// Number of days after which projects are deleted, which are stored in the backup folder.
        /// </summary>
        public int KeepProjectBackupFilesMaxDays = 30;

        /// <summary>
        ///  //Defines that CustomDB-folders older than X-Days will be deleted.
        /// </summary>
        public int DeleteCustomDBFoldersOlderThanMinDays = 3;

        /// <summary>
        /// CheckWritePermissionForKeyDirectories may reset this to false on the instance when the
        /// custom root fails its check.
        /// </summary>
        public bool EnableCustomDatabaseRoot;

        [XmlIgnore]
        public bool ResolvedTemplateDirWritePermission;
        [XmlIgnore]
        public bool ResolvedTemplateDownloadDirWritePermission;

        #region Resolved directory properties
        /// <summary>
        /// None of these properties are cached. Each read reflects the current field value,
        /// environment variables, working directory and MainAppVersion.
        /// </summary>
        public string ResolvedProgramTemplateDir { get { return ExpandAndReplace(ProgramTemplateDir); } }
        public string ResolvedVendorCertificatesDir { get { return ExpandAndReplace(VendorCertificatesDir); } }
        public string ResolvedDefaultDataDir { get { return ExpandAndReplace(DefaultDataDir); } }
        public string ResolvedTestDataDir { get { return ExpandAndReplace(TestDataDir); } }
        public string ResolvedResourceTemplatesDir { get { return ExpandAndReplace(ResourceTemplatesDir); } }
        public string ResolvedApplicationTempDir { get { return ExpandAndReplace(ApplicationTempDir); } }
        public string ResolvedApplicationVersionFlagDir { get { return ExpandAndReplace(ApplicationVersionFlagDir); } }
        public string ResolvedApplicationBuildDir { get { return ExpandAndReplace(ApplicationBuildDir); } }
        public string ResolvedApplicationDownloadDir { get { return ExpandAndReplace(ApplicationDownloadDir); } }
        public string ResolvedCustomDatabaseRootDir { get { return ExpandAndReplace(CustomDatabaseRootDir); } }
        public string ResolvedInitialProjectRootDir { get { return ExpandAndReplace(InitialProjectRootDir); } }
        public string ResolvedBackupDir { get { return ExpandAndReplace(BackupDir); } }
        public string ResolvedTemplateDir { get { return ExpandAndReplace(TemplateDir); } }
        public string ResolvedTemplateDownloadDir { get { return ExpandAndReplace(TemplateDownloadDir); } }
        public string ResolvedApplicationLicenseDir { get { return ExpandAndReplace(ApplicationLicenseDir); } }
        public string ResolvedTemplateLicenseDir { get { return ExpandAndReplace(TemplateLicenseDir); } }
        public string ResolvedUserDir { get { return ExpandAndReplace(UserDir); } }
        /// <summary>
        /// These three read from Mcp, which is never null, because its setter replaces null with a
        /// default instance.
        /// </summary>
        public string ResolvedMcpInstanceDir { get { return ExpandAndReplace(Mcp.McpInstanceDir); } }
        public string ResolvedConceptDocsDir { get { return ExpandAndReplace(Mcp.ConceptDocsDir); } }
        public string ResolvedAppDocsDir { get { return ExpandAndReplace(Mcp.AppDocsDir); } }
        #endregion

        McpSettings _mcp = new McpSettings();
        [XmlIgnore]
        public McpSettings Mcp
        {
            get { return _mcp; }
            // Assigning null stores fresh defaults instead, so the Mcp-based Resolved* properties
            // can always dereference it.
            set { _mcp = value ?? new McpSettings(); }
        }
        [XmlIgnore]
        System.Version MainAppVersion;

        /// <summary>
        /// A null version is ignored and any earlier version is kept. Until a version is set,
        /// {OAxAppVersion} stays literal in the resolved paths.
        /// </summary>
        public void SetMainAppVersion(Version ver)
        {
            if (ver == null)
                return;
            MainAppVersion = ver;
        }

        /// <summary>
        /// replace {OAxAppVersion} with value from AssemblyInfo
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string ReplaceOAxPlaceholder (string input)
        {
            // Replacement happens only when the input has text, contains the placeholder, and a
            // version is known. Otherwise the input comes back unchanged.
            if (string.IsNullOrWhiteSpace(input) == false && input.Contains(@"{OAxAppVersion}") && MainAppVersion != null)
            {
                try
                {
                    // Uses only Major and Minor joined by an underscore. Version 3.7.2 turns
                    // "Apps\{OAxAppVersion}" into "Apps\3_7".
                    input = input.Replace(@"{OAxAppVersion}", string.Format(@"{0}_{1}", MainAppVersion.Major, MainAppVersion.Minor));
                }
                catch (Exception)
                {
                    //ignored
                }
            }
            return input;
        }

        /// <summary>
        /// Empty or whitespace input is returned as is, not made absolute, so resolved properties
        /// of blank settings stay blank.
        /// </summary>
        private string ExpandAndReplace(string input)
        {
            if (string.IsNullOrWhiteSpace(input) == false)
            {
                // The order matters. The placeholder and variables are filled in first, then
                // backslashes become the platform separator, so GetFullPath sees a native path.
                // Finally trailing separators are cut. For example, ".\repository\apps\" with
                // current directory C:\Prog becomes "C:\Prog\repository\apps".
                return Path.GetFullPath(ExpandEnvVarsXPlat(ReplaceOAxPlaceholder(input)).Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }
            return input;
        }

        /// <summary>
        /// Like <see cref="System.Environment.ExpandEnvironmentVariables"/>; on platforms other than
        /// Windows the <c>$VAR</c> and <c>${VAR}</c> syntax is expanded as well.
        /// </summary>
        public static string ExpandEnvVarsXPlat(string input)
        {
            // Null, empty or whitespace input is returned unchanged.
            if (string.IsNullOrWhiteSpace(input))
                return input;

            try
            {
                // Expands %VAR% on every platform; names with no such variable stay in their %…%
                // form.
                input = Environment.ExpandEnvironmentVariables(input);

                // Non-Windows only: also handle the $VAR / ${VAR} syntax.
                if (!RuntimeInformation.IsOSPlatform(global::System.Runtime.InteropServices.OSPlatform.Windows))
                {
                    // Handles ${VAR} first. An unset variable keeps its literal text, so
                    // "${HOME}/x" becomes "/home/u/x" only when HOME is set, to /home/u.
                    input = Regex.Replace(input, @"\$\{([^}]+)\}", m =>
                        Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? m.Value);
                    // The bare form needs a letter or underscore after the dollar sign, so text
                    // like "$1" or a lone "$" is left alone.
                    input = Regex.Replace(input, @"\$([A-Za-z_][A-Za-z0-9_]*)", m =>
                        Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? m.Value);
                }

                return input;
            }
            catch
            {
                // On any error return the string as expanded so far.
                return input;
            }
        }

        /// <summary>
        /// Returns the directory provided with CustomDatabaseRootDirectory arg
        /// or returns null when invalid or not requested.
        ///
        /// This method is intended to be asked ONLY by framework admins.
        /// It is not intended to be used for direct access to filesystem during data processing.
        /// </summary>
        private string _useCustomDatabaseRootDir;
        /// <summary>
        /// The backing field is assigned only inside CheckWritePermissionForKeyDirectories, so this
        /// returns null until that check has accepted the custom root.
        /// </summary>
        public string GetCustomDatabaseRootDir()
        {
            return _useCustomDatabaseRootDir;
        }

        /// <summary>
        /// Shared by every instance; culture white-list findings are written here.
        /// </summary>
        private static readonly Logger _Logger = LogManager.GetLogger("Framework");

        // Process-wide set of culture white-list findings already written to the log.
        private static readonly HashSet<string> _reportedCultureWhiteListFindings =
            new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Returns resource pool extension white-list.
        /// </summary>
        /// <returns></returns>
        public HashSet<string> GetResourcePoolExtensionWhiteList()
        {
            // Builds a new set on each call. Entries are trimmed and lowercased, and blanks are
            // dropped, so "hfpf; TXT ;;csv" gives {hfpf, txt, csv} with no leading dots. The set's
            // own comparer is case-sensitive, so callers must lowercase what they look up.
            HashSet<string> retVal = new HashSet<string>();
            if (string.IsNullOrWhiteSpace(ResourcePoolExtensionWhiteList) == false)
            {
                string[] extensions = ResourcePoolExtensionWhiteList.Split(';');
                foreach (var extension in extensions)
                {
                    if (string.IsNullOrWhiteSpace(extension) == false)
                    {
                        retVal.Add(extension.Trim().ToLower());
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Semicolon-separated culture names, resolved and checked by
        /// GetRuntimeCultureInfoNamesWhiteList.
        /// </summary>
        public string RuntimeCultureInfoNamesWhiteList = "de-DE;de-AT;de-CH;en-US;en-GB;it-IT;it-CH;fr-FR";

        /// <summary>
        /// Returns the white-list of runtime culture info names from the system settings,
        /// resolved to specific culture names.
        ///
        /// Entries that equal the name of a specific culture (case-insensitively) are returned
        /// with the culture's well-known name. A neutral culture name such as "de" is resolved
        /// to its default specific culture. All other entries are ignored; each finding is
        /// logged once per process.
        /// </summary>
        /// <returns></returns>
        public HashSet<string> GetRuntimeCultureInfoNamesWhiteList()
        {
            // Empty or whitespace text gives an empty set. The set matches case-insensitively.
            HashSet<string> retVal = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(RuntimeCultureInfoNamesWhiteList))
            {
                return retVal;
            }

            // Maps a name in any casing to the canonical spelling of a specific culture, so
            // "DE-de" is stored as "de-DE". TryAdd keeps the first name and ignores repeats.
            Dictionary<string, string> specific = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                specific.TryAdd(c.Name, c.Name);
            }
            // The invariant culture has an empty name and is left out, so a blank entry can never
            // count as neutral.
            HashSet<string> neutral = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
            {
                if (c.Name.Length > 0)
                {
                    neutral.Add(c.Name);
                }
            }

            // Entries are trimmed and empty ones skipped, so "de-DE; ;en-US" yields two names.
            foreach (var entry in RuntimeCultureInfoNamesWhiteList.Split(';'))
            {
                var name = entry.Trim();
                if (name.Length == 0)
                    continue;

                // A direct match with a specific culture is added under its canonical name, with
                // no log entry.
                if (specific.TryGetValue(name, out var wellKnown))
                {
                    retVal.Add(wellKnown);
                }
                else if (neutral.Contains(name))
                {
                    //neutral culture: map to its default specific culture
                    string resolved = null;
                    try
                    {
                        // Asks the runtime for the neutral culture's default specific culture; for
                        // "de" this is usually "de-DE".
                        resolved = CultureInfo.CreateSpecificCulture(name).Name;
                    }
                    catch (CultureNotFoundException)
                    {
                        //no specific culture available
                    }
                    // The resolved name must itself be a known specific culture. If it is, the
                    // entry is added and an Info finding is logged.
                    if (resolved != null && specific.TryGetValue(resolved, out wellKnown))
                    {
                        retVal.Add(wellKnown);
                        ReportCultureWhiteListFinding(LogLevel.Info, $"RuntimeCultureInfoNamesWhiteList: neutral culture '{name}' is replaced by '{wellKnown}'.");
                        continue;
                    }
                    //fallthrough: neutral culture without a matching specific culture is not suggestable
                    ReportCultureWhiteListFinding(LogLevel.Warn, $"RuntimeCultureInfoNamesWhiteList: '{name}' is not a known specific culture name and is ignored.");
                }
                else
                {
                    ReportCultureWhiteListFinding(LogLevel.Warn, $"RuntimeCultureInfoNamesWhiteList: '{name}' is not a known specific culture name and is ignored.");
                }
            }

            return retVal;
        }

        /// <summary>
        /// Writes a culture white-list finding to the log, each distinct message only once per process.
        /// </summary>
        private static void ReportCultureWhiteListFinding(LogLevel level, string message)
        {
            // The lock guards the static set against concurrent callers. Only the first Add of a
            // given message text succeeds, and repeats return early.
            lock (_reportedCultureWhiteListFindings)
            {
                if (_reportedCultureWhiteListFindings.Add(message) == false)
                {
                    return;
                }
            }
            // Logs outside the lock, so a slow log target does not block other callers that are
            // checking the set.
            _Logger.Log(level, message);
        }

        public string ResourcePoolExtensionWhiteList = "hfpf;txt;csv;xlsx;xls;xlsm;doc;docx;pdf;zip;pptx;ppt;html;htm;shtml;shtm;xml;chm;rtf;odt;ods;odp;odg"; //semicolon separated values, or null if unused


        /// <summary>
        /// Checks the write permission for all key directories.
        /// </summary>
        /// <param name="sessionMD5"></param>
        /// <param name="logErr"></param>
        /// <returns></returns>
        public bool CheckWritePermissionForKeyDirectories(string sessionMD5, ref HashSet<string> logErr)
        {
            // Gathers the resolved folders to test. The custom database root is added only when
            // enabled, and the template folders only when web features are on.
            List<String> relevantDirs = new();
            relevantDirs.Add(ResolvedUserDir);
            relevantDirs.Add(ResolvedApplicationTempDir);
            relevantDirs.Add(ResolvedDefaultDataDir);
            relevantDirs.Add(ResolvedApplicationBuildDir);
            relevantDirs.Add(ResolvedApplicationVersionFlagDir);
            relevantDirs.Add(ResolvedBackupDir);
            //Damit der Test die korrekten Verzeichnisse verwendet, muessen die effektiven vorher geholt werden.
            if (EnableCustomDatabaseRoot)
            {
                relevantDirs.Add(ResolvedCustomDatabaseRootDir);
            }
            if (EnableWebfeatures == true)
            {
                relevantDirs.Add(ResolvedTemplateDir);
                relevantDirs.Add(ResolvedTemplateDownloadDir);
            }

            // Because logErr is passed by ref, a null argument is replaced and the caller receives
            // the new set.
            if (logErr == null)
            {
                logErr = new HashSet<String>();
            }

            foreach (var dir in relevantDirs)
            {
                // allowCreate is true, so a missing folder is created before its write test. A
                // null return means the folder passed.
                Exception ex = Check_FolderWritePermission(dir, sessionMD5, true);
                if (ex != null)
                {
                    logErr.Add(string.Format(@"Dir: {0}, EXCEPTION: {1}", dir, ex.ToString()));
                }
                else
                {
                    //Die Effektivtbank für eine erfolgreiche Verwendung wird hier festgelegt.
                    if (EnableCustomDatabaseRoot && string.IsNullOrWhiteSpace(ResolvedCustomDatabaseRootDir) == false && Directory.Exists(ResolvedCustomDatabaseRootDir.Trim()) && dir.Trim().ToLower().Equals(ResolvedCustomDatabaseRootDir.Trim().ToLower()))
                    {
                        // Only a custom root that passed the test and exists is accepted. The path
                        // is matched case-insensitively after trimming.
                        _useCustomDatabaseRootDir = ResolvedCustomDatabaseRootDir;
                    }
                   
                }
            }
            // If the custom root is enabled but was not accepted, the feature is switched off on
            // this instance and an error entry makes the result false.
            if (EnableCustomDatabaseRoot && string.IsNullOrEmpty(_useCustomDatabaseRootDir))
            {
                EnableCustomDatabaseRoot = false;
                _useCustomDatabaseRootDir = null;
                logErr.Add(@"CustomDB_DirectoryError - Directory does not exist, or missing write permission");
            }
            // Entries already in logErr when the method was called also count, so a non-empty
            // input set always yields false.
            return (logErr.Count == 0);
        }

        /// <summary>
        /// Returns true when nothing is missing, even if logErr already holds entries. With
        /// creation, it returns false if logErr ends up with any entries, including the caller's.
        /// </summary>
        public bool CheckDirectories(bool pbCreateIfMissing, ref Dictionary<string, Exception> logErr)
        {
            if (logErr == null) logErr = new Dictionary<string, Exception>();
            // The build folder is wiped on each call and failures are ignored. After a successful
            // wipe it is then reported missing and recreated empty.
            if (Directory.Exists(ResolvedApplicationBuildDir)) 
                try
                {
                    Directory.Delete(ResolvedApplicationBuildDir, true);
                }
                catch { }
                

            List<String> missingDirList = new List<string>();
            if (!Directory.Exists(ResolvedUserDir)) missingDirList.Add(ResolvedUserDir);
            if (!Directory.Exists(ResolvedTemplateLicenseDir)) missingDirList.Add(ResolvedTemplateLicenseDir);
            if (!Directory.Exists(ResolvedTemplateDir)) missingDirList.Add(ResolvedTemplateDir);
            if (!Directory.Exists(ResolvedTemplateDownloadDir)) missingDirList.Add(ResolvedTemplateDownloadDir);
            if (!Directory.Exists(ResolvedApplicationLicenseDir)) missingDirList.Add(ResolvedApplicationLicenseDir);
            if (!Directory.Exists(ResolvedApplicationTempDir)) missingDirList.Add(ResolvedApplicationTempDir);
            if (!Directory.Exists(ResolvedDefaultDataDir)) missingDirList.Add(ResolvedDefaultDataDir);
            if (!Directory.Exists(ResolvedApplicationBuildDir)) missingDirList.Add(ResolvedApplicationBuildDir);
            if (!Directory.Exists(ResolvedApplicationDownloadDir)) missingDirList.Add(ResolvedApplicationDownloadDir);
            if (!Directory.Exists(ResolvedInitialProjectRootDir)) missingDirList.Add(ResolvedInitialProjectRootDir);
            // The custom database root is checked only while it is enabled.
            if (EnableCustomDatabaseRoot && !Directory.Exists(ResolvedCustomDatabaseRootDir)) missingDirList.Add(ResolvedCustomDatabaseRootDir);
            if (!Directory.Exists(ResolvedTestDataDir)) missingDirList.Add(ResolvedTestDataDir);
            if (!Directory.Exists(ResolvedResourceTemplatesDir)) missingDirList.Add(ResolvedResourceTemplatesDir);
            if (!Directory.Exists(ResolvedApplicationVersionFlagDir)) missingDirList.Add(ResolvedApplicationVersionFlagDir);
            if (!Directory.Exists(ResolvedBackupDir)) missingDirList.Add(ResolvedBackupDir);

            if (missingDirList.Count > 0)
            {
                foreach (var mdir in missingDirList)
                {
                    // Every missing folder is first recorded with a null exception; creation below
                    // removes the entry or replaces it with the error.
                    logErr[mdir] = null;
                }
                if (pbCreateIfMissing == true)
                {
                    foreach (var mdir in missingDirList)
                    {
                        try
                        {
                            Directory.CreateDirectory(mdir);
                            logErr.Remove(mdir);
                        }
                        catch (Exception e)
                        {
                            logErr[mdir] = e;
                        }
                    }
                    return (logErr.Count == 0);
                }
                else
                {
                    foreach (var mdir in missingDirList)
                    {
                        // Without permission to create, every missing folder gets an explanatory
                        // exception and the result is false.
                        logErr[mdir] = new Exception(String.Format("Directory '{0}' does not exist and no permission for creation was granted.", mdir));
                    }
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns null on success and an exception describing the failure otherwise; it never
        /// throws. A missing folder is created only when allowCreate is true.
        /// </summary>
        private Exception Check_FolderWritePermission(string checkDirPath, string sessionMD5, bool allowCreate = false)
        {
            // Check dir exist
            // --------------
            if (!Directory.Exists(checkDirPath))
            {
                if (allowCreate == true)
                {
                    try
                    {
                        Directory.CreateDirectory(checkDirPath);
                    }
                    catch (Exception exc)
                    {
                        return new Exception(String.Format("Check_FolderWritePermission(): Directory '{0}' could not be created.", checkDirPath), exc);
                    }
                }
                else
                {
                    return new Exception(String.Format("Check_FolderWritePermission(): Directory '{0}' does not exist.", checkDirPath));
                }
            }
            // Check for file write and delete
            // -------------------------------
            if (!String.IsNullOrWhiteSpace(checkDirPath)
                && !String.IsNullOrWhiteSpace(sessionMD5)
                && Directory.Exists(checkDirPath))
            {
                // The session value makes the probe file name distinct per session, for example
                // chkWrPerm_ab12.txt.
                string testFileName = Path.Combine(checkDirPath, string.Format(@"chkWrPerm_{0}.txt", sessionMD5.Trim()));
                try
                {
                    // DeleteOnClose removes the probe file when the stream is disposed. Returning
                    // from inside the using block still disposes it, so no file is left behind.
                    using (FileStream fs = File.Create
                        (
                            testFileName,
                            1,
                            FileOptions.DeleteOnClose
                        ))
                    {
                        return null;
                    }
                }
                catch (UnauthorizedAccessException e)
                {
                    // Each failure type is returned rather than thrown, so callers can record it
                    // per folder.
                    return e;
                }
                catch (IOException e)
                {
                    return e;
                }
                catch (Exception e)
                {
                    return e;
                }
            }
            // Default return
            // --------------
            return new Exception(String.Format("Check_FolderWritePermission(): Check could not be performed."));
        }
    }
}
