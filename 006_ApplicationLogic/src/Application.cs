/*
 * Coordinates application startup and holds its shared state. Paths, language, logger and license
 * error lists are static; settings, histories, resource pools and license handlers live on the
 * instance. InitApplication runs the startup in a fixed order: check the startup folder, store
 * settings and language, record the culture, create the user folder and write config snapshots,
 * apply the user overrides, check the directories, and set up logging. It then loads the histories
 * and resource pools from XML, saves them back, and loads the licenses before the Windows file
 * association. The Save* methods write into SystemSettings.ResolvedUserDir, so they need
 * SystemSettings and ApplicationStartupPath set by InitApplication first.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ChartData;
using ApplicationLogic.DataObjects.ChartData.DataPoints;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Helper;
using ApplicationLogic.Licensing;
using ApplicationLogic.ResourcePools;
using CBClient;
using ICSharpCode.SharpZipLib.Zip;
using NLog;
using OAAppFrame.Common;
using OAAppFrame.GeneralTypes;
using OAAppFrame.Handlers;
using OAAppFrame.Licensing;
using OAAppFrame.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;

namespace ApplicationLogic
{
    /// <summary>
    /// Instance and static members are mixed here: a second call to InitApplication overwrites the
    /// static paths, language handler and legacy error list left by the first, while
    /// InitLicenseErrors keeps growing because it is appended to and never cleared.
    /// </summary>
    [Serializable]
    public class Application
    {
        #region STANDARD APP ID
        /// <summary>
        /// These are compile-time constants, and XmlSerializer never writes const members, whatever
        /// attribute they carry; each string pairs a readable prefix with a GUID suffix.
        /// </summary>
        [XmlIgnore]
        public const string GlobalAppID_ImportTableBackup = "import_table_backup_5a45b892-8bde-4911-af6a-67b2a409a67d";
        [XmlIgnore]
        public const string GlobalAppID_ImportExcel = "excel_einlesen_c46dc2ea-3584-440a-b5f5-6ab9fa932704";
        [XmlIgnore]
        public const string GlobalAppID_ImportText = "textdatei_einlesen_9728f7ba-b94a-4d14-adbe-62cb7a37104a";
        [XmlIgnore]
        public const string GlobalAppID_ImportDORVITEC = "dorvitec_buchungen_einlesen_e92dbfbe-d557-4a27-ae18-ecf5d5767820";
        [XmlIgnore]
        public const string GlobalAppID_ImportOARS = "import_oax_table_container_32810e4d-13a4-4ec1-929e-d9a51db7eb81";
        [XmlIgnore]
        public const string GlobalAppID_FunctionCall = "funktionsaufruf_a9945995-493d-471c-8907-faaaf281c53d";
        [XmlIgnore]
        public const string GlobalAppID_Sort = "sortieren_a572bea0-6975-4982-b48c-9b8d372bbca7";
        [XmlIgnore]
        public const string GlobalAppID_Filter = "filtern_5f5fcb62-79a6-4e05-8fbf-c11a0381c034";
        [XmlIgnore]
        public const string GlobalAppID_FilterFreeText = "filtern_freitext_66f2606d-5db6-4d00-b9e9-3fbabbfd09ad";
        [XmlIgnore]
        public const string PrefixAutoSearchCondFormat = "AutoSearchFormat__";
        #endregion

        #region STATIC('CONSTANT') STRINGS (EXTENSION, PATH...)
        /// <summary>
        /// Used as the full name of the project-file association that Do_WindowsFileAssociation
        /// registers.
        /// </summary>
        public const string ApplicationName = "dorvitec openAnalyzerX";
        public const string IconsSubDir = "icons";
        public const string LanguageSubDir = "languages";
        public const string AppSubDir = "apps";
        /// <summary>
        /// Every extension keeps its leading dot, because InitApplication builds search patterns as
        /// "*" + extension, for example "*.oaalx". The resource-table extension is the exception:
        /// it enters the whitelist with the dot removed.
        /// </summary>
        public const string ApplicationLicenseFileExtension = ".oaalx";
        public const string TemplateLicenseFileExtension = ".oatlx";
        public const string McpLicenseFileExtension = ".oamlx";
        public const string TemplatePackageExtension = ".oatxp";
        public const string TemplateFileExtension = ".oatx";
        public const string ProjectFileExtension = ".oapx";
        public const string BackupFileExtension = ".oabk";
        public const string ParameterFileExtension = ".oaap";
        public const string AnalysisFileExtension = ".oaan";
        public const string ResourceTableFileExtension = ".oars";
        public const string TableLayoutStoreExtension = ".oalys";
        public const string TableLayoutContainerExtension = ".oalyc";
        public const string VisualTableCoordsContainerExtension = ".oatt";
        #endregion

        #region FIELDS
        public bool IsInDebugMode = false;
        /// <summary>
        /// ConfigureTraceLogging changes the levels of the NLog rule named "OA" and then calls
        /// ReconfigExistingLoggers, so this logger, created at type initialization, picks up the
        /// new levels.
        /// </summary>
        public static Logger ApplicationLogger = NLog.LogManager.GetLogger("OA");
        /// <summary>
        /// Set from SystemSettings.ResolvedInitialProjectRootDir only after the user overrides are
        /// applied, so it reflects an accepted override root.
        /// </summary>
        [XmlIgnore]
        public string InitialProjectFolder = string.Empty;
        #endregion

        #region APPLICATION INFO
        /// <summary>
        /// Null until InitApplication accepts an existing folder. The save methods pass it to
        /// Directory.SetCurrentDirectory, which throws ArgumentNullException when it is null.
        /// </summary>
        public static string ApplicationStartupPath { get; private set; }
        public static string SystemConfigPath { get; private set; }
        public static AssemblyInfo AssemblyInfo { get; private set; }
        public static SystemInfo SystemInfo { get; private set; }
        /// <summary>
        /// Used by IsFirstVersionLaunch to name its flag file; with "1.0.0" the file is
        /// "OA_VersionFlag_1.0.0".
        /// </summary>
        public static string ApplicationVersion = "1.0.0";
        public static string ApplicationVersionRevision = "1.0.0 (0)";
        [XmlIgnore]
        public static string DevInfoTag = "-";
        /// <summary>
        /// HasDevInfoTag is computed once, during static initialization, after DevInfoTag, because
        /// field initializers run in text order. With the default "-" it is false, and assigning
        /// DevInfoTag later does not recompute it.
        /// </summary>
        [XmlIgnore]
        public static bool HasDevInfoTag = !string.IsNullOrWhiteSpace(DevInfoTag) && !DevInfoTag.Equals("-");
        public enum ApplicationMode { User, Developer, Maintenance }
        #endregion Application info

        #region PARAMETER, SETTINGS ETC.
        /// <summary>
        /// UserSettings and SystemSettings are assigned by InitApplication. SetUserSettingsByXML
        /// can later replace UserSettings as a whole.
        /// </summary>
        public UserSettings UserSettings { get; private set; }
        public SystemSettings SystemSettings { get; private set; }
        public FeatureSettings FeatureSettings { get; private set; }
        public SessionSettings SessionSettings { get; private set; }
        /// <summary>
        /// Process-wide counter starting at 0 and read through GetNextID.
        /// </summary>
        private static long _CurrentID = 0;
        /// <summary>
        /// Created once per process at type initialization. InitApplication hands its MD5 string to
        /// the write-permission check of the key directories.
        /// </summary>
        public static Guid SessionID = Guid.NewGuid();
        public static Guid DebugSessionID = Guid.NewGuid();
        /// <summary>
        /// Replaced in InitApplication by the list from SystemSettings plus "oars": ".oars" with
        /// the dot trimmed and lower-cased. The HashSet ignores the entry if the list already held
        /// it.
        /// </summary>
        [XmlIgnore]
        public static HashSet<string> ResourcePoolExtWhiteList { get; private set; } = new HashSet<string>();
        #endregion PARAMETER, SETTINGS ETC.

		#region LANGUAGE
		public static LanguageHandler LanguageHandler { get; private set; }
        /// <summary>
        /// Snapshot set through SetLanguageHandlerOriginal. InitApplication prefers it over
        /// LanguageHandler when writing the language .xml.new file, then sets it back to null.
        /// </summary>
        [XmlIgnore]
        public static LanguageHandler LanguageHandlerOrg { get; private set; }
		#endregion

		#region LICENSE KEY 
        /// <summary>
        /// InitLicenseErrors collects formatted warnings and errors from the template-license step.
        /// InitLegacyListErrors is replaced as a whole from the legacy signature problems.
        /// </summary>
        public static List<string> InitLicenseErrors { get; private set; } = new List<string>();
        public static List<string> InitLegacyListErrors { get; private set; } = new List<string>();
        /// <summary>
        /// The three license handlers stay null until the license section of InitApplication runs.
        /// HasEditRights (outside User mode), IsDeveloperWithKey and SetVendorKeyPath dereference
        /// them, so they must not be called earlier.
        /// </summary>
        public ApplicationLicenseHandler ApplicationLicense { get; private set; } = null;
        public TemplateLicenseHandler TemplateLicenses { get; private set; } = null;
        public LegacySignatureHandler LegacySignatures { get; private set; } = null;
        #endregion LICENSE KEY 

        #region Rights

        /// <summary>
        /// A null app counts as editable. Otherwise the mode check runs first and short-circuits,
        /// so in User mode the result is false without touching the license handlers. In Developer
        /// or Maintenance mode the template licenses decide, given whether the application license
        /// marks the current user as a developer.
        /// </summary>
        public bool HasEditRights(BaseApp app)
        {
            if (app == null)
            {
                return true;
            }

            return IsInDeveloperOrMaintenanceMode &&
                TemplateLicenses.HasEditRights(
                    app,
                    ApplicationLicense.IsCurrentUserDeveloper);
        }

        /// <summary>
        /// A null argument leaves any earlier snapshot in place. If cloning fails, the snapshot
        /// becomes null, and InitApplication then falls back to the live LanguageHandler. This is
        /// an instance method but it sets a static property.
        /// </summary>
        public void SetLanguageHandlerOriginal(LanguageHandler langHandler)
        {
            if (langHandler == null)
            {
                return;
            }
            try
            {
                // Stores the result of CloneFactory rather than the passed reference.
                LanguageHandlerOrg = CloneFactory<LanguageHandler>.GetClone(langHandler);
            }
            catch
            {
                LanguageHandlerOrg = null;
            }
        }

        /// <summary>
        /// Creates a handler only when none is set; an existing handler is never replaced.
        /// </summary>
        public static void EnsureDefaultLanguageHandler()
        {
            if (LanguageHandler == null)
            {
                LanguageHandler = new LanguageHandler();
            }
        }

        /// <summary>
        /// True only when a vendor key container is loaded in the template licenses and the
        /// application license marks the current user as a developer.
        /// </summary>
        public bool IsDeveloperWithKey()
        {
            return TemplateLicenses.VendorKeyContainer != null && ApplicationLicense.IsCurrentUserDeveloper;
        }
        #endregion

        #region HISTORIES
        /// <summary>
        /// Both histories are read from XML in the user folder during InitApplication; a missing or
        /// unreadable file yields a new, empty handler.
        /// </summary>
        public AppHistoryHandler AppHistory { get; private set; }
        public CustomDBFolderHistoryHandler CustDBFolderHistory { get; private set; }
        #endregion HISTORIES

        #region POOL HANDLING
        /// <summary>
        /// Loaded from ResourcePools.xml in InitApplication; if that file is missing or fails to
        /// load, a new handler is used.
        /// </summary>
        public ResourcePoolHandler PoolHandler { get; private set; } = null;
        #endregion

        #region APPLICATION MODE
        /// <summary>
        /// InitApplication resets this to User on every call. Developer and Maintenance both
        /// satisfy IsInDeveloperOrMaintenanceMode, which HasEditRights requires.
        /// </summary>
        public ApplicationMode Mode { get; set; }
        public bool IsInMaintenanceMode { get { return this.Mode == Application.ApplicationMode.Maintenance; } }
        public bool IsInUserMode { get { return this.Mode == Application.ApplicationMode.User; } }
        public bool IsInDeveloperMode { get { return this.Mode == Application.ApplicationMode.Developer; } }
        public bool IsInDeveloperOrMaintenanceMode { get { return this.Mode == Application.ApplicationMode.Maintenance || this.Mode == Application.ApplicationMode.Developer; } }
        #endregion

        #region THREADING
        /// <summary>
        /// Captured once, from whichever thread first initializes this type.
        /// SynchronizationContext.Current is null on a thread without a context, so this field can
        /// be null.
        /// </summary>
        public static readonly SynchronizationContext SYNCCONTEXT = SynchronizationContext.Current;
        #endregion

        #region CULTURE 
        /// <summary>
        /// Set from CultureInfo.GetCultureInfo using the current culture's name, which gives a
        /// read-only culture for that name rather than the current culture object itself.
        /// </summary>
        [XmlIgnore]
        public CultureInfo CultureInfoStartup { get; private set; }
        /// <summary>
        /// Holds CultureInfo.DefaultThreadCurrentCulture as it was at startup, which may be null.
        /// </summary>
        [XmlIgnore]
        private CultureInfo _defaultThreadCultureStartup;
        #endregion

        #region EXTRA TYPES
        /// <summary>
        /// Passed to XMLFunctions.StringToObject when the app history and the custom-DB history are
        /// read, so objects of these types inside those files can be deserialized.
        /// </summary>
        public static readonly Type[] EXTRA_TYPES = new Type[]
        {
            // INCLUDE ALL FOR PERSISTENCE HERE
            typeof(ListContainer<object>),
            typeof(ListContainer<LabeledValue>),
            typeof(BaseDataPoint),
            typeof(DrilldownParameterContainer),
        };

        #endregion EXTRA TYPES


        /// <summary>
        /// The process default culture is restored even when the saved value is null, which clears
        /// the default. The current culture is reset on the calling thread only, and only if a
        /// startup culture was recorded.
        /// </summary>
        public void RestoreStartupCulture()
        {
            CultureInfo.DefaultThreadCurrentCulture = this._defaultThreadCultureStartup;
            if (this.CultureInfoStartup != null)
            {
                Thread.CurrentThread.CurrentCulture = this.CultureInfoStartup;
            }
        }

        /// <summary>
        /// Blank or whitespace XML is ignored and keeps the current settings; otherwise the whole
        /// UserSettings object is replaced. Nothing is written to disk here.
        /// </summary>
        public void SetUserSettingsByXML(string xml)
        {
            if (!string.IsNullOrWhiteSpace(xml))
            {
                UserSettings = CloneFactory<UserSettings>.GetCloneFromXML(xml);
            }
        }

        /// <summary>Init application.</summary>
        public bool InitApplication(
            string applicationDir,
            string systemConfigPath,
            SystemSettings sysSet,
            UserSettings usrSet,
            LanguageHandler langHandler)
        {
            #region SET STARTUP PATH AND CONFIG LOCATION
            // A missing folder throws before any static or instance state is changed.
            if (Directory.Exists(applicationDir))
            {
                ApplicationStartupPath = applicationDir;
                SystemConfigPath = systemConfigPath;
                ApplicationLogger.Info($"ApplicationStartupPath: {ApplicationStartupPath}");
            }
            else
            {
                throw new Exception("InitApplication(): Directory '" + applicationDir + "' could not be found.");
            }
            #endregion

            #region SYSTEM-, USER SETTINGS, LANGUAGE, COLORS AND CULTURE INFO
            // SETTINGS
            this.SystemSettings = sysSet;
            // The LanguageFile and FeatureFile defaults below are filled in only after
            // SaveUserSettings has written the file, so blanks stay blank in the saved user
            // config.
            this.UserSettings = usrSet;

            // LANGUAGE
            LanguageHandler = langHandler;

            // SAVE STARTUP CULTURE INFO
            CultureInfoStartup = CultureInfo.GetCultureInfo(CultureInfo.CurrentCulture.Name);
            // Kept for RestoreStartupCulture.
            _defaultThreadCultureStartup = CultureInfo.DefaultThreadCurrentCulture;
            ApplicationLogger.Info($"CultureInfo.CurrentCulture (Startup): {CultureInfoStartup}");
            // The tuple carries OS platform, OS description and framework description, in the
            // order logged below.
            var platformInfo = EnvironmentHelper.GetCurrentOSPlatformFrameworkInfo();
            ApplicationLogger.Info($"Current OS Platform: {platformInfo.Item1}");
            ApplicationLogger.Info($"Current OS Description: {platformInfo.Item2}");
            ApplicationLogger.Info($"Current Framework Description: {platformInfo.Item3}");
            #endregion

            #region APPLICATION MODE
            // Every initialization starts in User mode, whatever mode was set before.
            Mode = ApplicationMode.User;
            #endregion

            #region CHANGE CURRENT DIR
            // Relative paths used after this point resolve against the startup folder; the save
            // methods set the same folder again before writing.
            Directory.SetCurrentDirectory(ApplicationStartupPath);
            #endregion

            #region USER-DIR EXISTS (TRY TO CREATE / EXCEPTION OTHERWISE)
            // A failure to create the folder is swallowed; the existence check afterwards decides
            // and throws with the resolved path.
            if (!Directory.Exists(SystemSettings.ResolvedUserDir))
            {
                try
                {
                    Directory.CreateDirectory(SystemSettings.ResolvedUserDir);
                }
                catch
                {
                }

                if (!Directory.Exists(SystemSettings.ResolvedUserDir))
                {
                    throw new Exception("InitApplication(): User-Directory '" + SystemSettings.ResolvedUserDir + "' does not exist / could not be created.");
                }
            }
            #endregion

            #region SAVE USER CONFIG, SYSTEM CONFIG .NEW
            // save system config .new (save as file to copy manually if OA-shutdown is required)
            SaveSystemSettingsNew();
            // The SystemConfig.xml.new snapshot written just above holds the system settings
            // before the user overrides below are applied. Example: a whitelist from settings of
            // {"csv"} becomes {"csv", "oars"}.
            ResourcePoolExtWhiteList = SystemSettings.GetResourcePoolExtensionWhiteList();
            ResourcePoolExtWhiteList.Add(ResourceTableFileExtension.TrimStart('.').ToLower());
            // save user config to CURRENT VERSION file name ensuring compatibility!
            SaveUserSettings();
            #endregion

            #region CHECK USER CONFIG CURRENT VALUES
            // The defaults are filled in memory only; the file was already saved, as noted above.
            if (string.IsNullOrWhiteSpace(UserSettings.LanguageFile))
            {
                UserSettings.LanguageFile = SystemSettings.DefaultLanguageFile;
            }
            if (string.IsNullOrWhiteSpace(UserSettings.FeatureFile))
            {
                UserSettings.FeatureFile = SystemSettings.DefaultFeatureFile;
            }
            #endregion

            #region USER CONFIG OVERRIDES
            // When overrides are enabled, the web-feature flag, the custom-DB flag and both auto
            // install/update flags are copied even when false. The two root folders are copied
            // only when all four checks below pass.
            if (UserSettings.EnableSystemSettingsOverride)
            {
                ApplicationLogger.Info("[==== START: UserConfig.Overrides ====]");
                ApplicationLogger.Info("<UserConfig.EnableSystemSettingsOverride> = TRUE");
                #region ENABLE WEBFEATURE
                ApplicationLogger.Info("<UserConfig.OverrideEnableWebfeatures> = {0}", UserSettings.OverrideEnableWebfeatures.ToString().ToUpper());
                SystemSettings.EnableWebfeatures = UserSettings.OverrideEnableWebfeatures;
                #endregion ENABLE WEBFEATURE
                #region AUTO INSTALL AND UPDATE APPS
                ApplicationLogger.Info("<UserConfig.OverrideAutoInstallAppsOnStartup> = {0}", UserSettings.OverrideAutoInstallAppsOnStartup.ToString().ToUpper());
                SystemSettings.AutoInstallAppsOnStartup = UserSettings.OverrideAutoInstallAppsOnStartup;
                ApplicationLogger.Info("<UserConfig.OverrideAutoUpdateAppsOnStartup> = {0}", UserSettings.OverrideAutoUpdateAppsOnStartup.ToString().ToUpper());
                SystemSettings.AutoUpdateAppsOnStartup = UserSettings.OverrideAutoUpdateAppsOnStartup;
                #endregion AUTO INSTALL AND UPDATE APPS
                #region INITIAL ROOT FOLDER
                // The override needs the flag set, a non-blank raw value, a resolved path that
                // differs from the system one, and an existing folder. The raw, unresolved value
                // is then copied, so SystemSettings resolves it itself. Example: an override root
                // that does not exist leaves the system root unchanged.
                if (UserSettings.OverrideEnableInitialProjectRoot &&
                    !string.IsNullOrWhiteSpace(UserSettings.OverrideInitialProjectRootDir) &&
                    !string.Equals(
                        SystemSettings.ResolvedInitialProjectRootDir,
                        UserSettings.ResolvedInitialProjectRootDir) &&
                    Directory.Exists(UserSettings.ResolvedInitialProjectRootDir))
                {
                    ApplicationLogger.Info("<UserConfig.OverrideInitialProjectRootDir> = {0}", UserSettings.ResolvedInitialProjectRootDir);
                    SystemSettings.InitialProjectRootDir = UserSettings.OverrideInitialProjectRootDir;
                }
                #endregion INITIAL ROOT FOLDER
                #region CUSTOM_DB
                ApplicationLogger.Info("<UserConfig.OverrideEnableCustomDatabaseRoot> = {0}", UserSettings.OverrideEnableCustomDatabaseRoot.ToString().ToUpper());
                // The enable flag is taken over even if the directory check below fails, so the
                // custom-DB root can end up enabled with the system's own folder.
                SystemSettings.EnableCustomDatabaseRoot = UserSettings.OverrideEnableCustomDatabaseRoot;

                if (UserSettings.OverrideEnableCustomDatabaseRoot &&
                    !string.IsNullOrWhiteSpace(UserSettings.OverrideCustomDatabaseRootDir) &&
                    !string.Equals(
                        SystemSettings.ResolvedCustomDatabaseRootDir,
                        UserSettings.ResolvedCustomDatabaseRootDir) &&
                    Directory.Exists(UserSettings.ResolvedCustomDatabaseRootDir))
                {
                    ApplicationLogger.Info("<UserConfig.OverrideCustomDatabaseRootDir> = {0}", UserSettings.ResolvedCustomDatabaseRootDir);
                    SystemSettings.CustomDatabaseRootDir = UserSettings.OverrideCustomDatabaseRootDir;
                }
                #endregion CUSTOM_DB
                ApplicationLogger.Info("[==== END: UserConfig.Overrides ====]");
            }
            #endregion

            #region CHECK DIRECTORIES
            var sessionIDMD5 = StringHelper.GetMD5HashString(SessionID.ToString());

            // check directories
            var dirErrDict = new Dictionary<string, Exception>();

            // CheckDirectories fills dirErrDict with one path-to-exception entry per failure. Each
            // entry is logged, and the failing paths are joined with CRLF into the inner
            // exception's message.
            if (false == SystemSettings.CheckDirectories(true, ref dirErrDict))
            {
                foreach (var kvp in dirErrDict)
                {
                    ApplicationLogger.Error(kvp.Value, "CheckDirectories: could not create '{0}'", kvp.Key);
                }
                throw new AppFrameException(
                    "InitApplication(): Some of the openAnalyzerX system directories could not be found (and not being created).",
                    "Please check file '" + SystemConfigPath + "'.",
                    new Exception(string.Join("\r\n", dirErrDict.Keys).Trim()));
            }
            var dirNoWriteAccess = new HashSet<string>();
            // Failing directories are collected in dirNoWriteAccess and reported the same way,
            // joined with CRLF.
            if (false == SystemSettings.CheckWritePermissionForKeyDirectories(sessionIDMD5, ref dirNoWriteAccess))
            {
                throw new AppFrameException(
                    "InitApplication(): SystemSettings.CheckWritePermissionForKeyDirectories",
                    "Please check file '" + SystemConfigPath + "'.",
                    new Exception(string.Join("\r\n", dirNoWriteAccess).Trim()));
            }
            #endregion

            #region INITIAL ROOT AND EXCEPTION HANDLING
            // INIT INITIAL PROJECT FOLDER
            InitialProjectFolder = SystemSettings.ResolvedInitialProjectRootDir;
            // INIT EXCEPTION HANDLING
            ConfigureTraceLogging();
            #endregion

            #region SAVE LANGUAGE
            // Writes "<LanguageFile>.xml.new" into the application temp folder, for example
            // "DE.xml.new" when LanguageFile is "DE". SaveOtherLanguages then writes snapshots of
            // the other languages, and the original snapshot is dropped so it is not reused.
            var languageHandlerToSave = LanguageHandlerOrg;
            if (LanguageHandlerOrg == null)
            {
                languageHandlerToSave = LanguageHandler;
            }
            SaveLanguage(languageHandlerToSave, Path.Combine(SystemSettings.ResolvedApplicationTempDir, this.UserSettings.LanguageFile + ".xml.new"));
            SaveOtherLanguages(LanguageHandler.LoadedLanguage, SystemSettings.ResolvedApplicationTempDir, Path.Combine(ApplicationStartupPath, SystemSettings.RepositorySubDir, LanguageSubDir));
            LanguageHandlerOrg = null;
            #endregion

            // instantiate histories
            StreamReader streamIn = null;
            #region APP HISTORY
            if (File.Exists(Path.Combine(SystemSettings.ResolvedUserDir, "AppHistory.xml")))
            {
                try
                {
                    using (streamIn = new StreamReader(Path.Combine(SystemSettings.ResolvedUserDir, "AppHistory.xml")))
                    {
                        string stringObject = streamIn.ReadToEnd();
                        AppHistory = OAAppFrame.Common.XMLFunctions.StringToObject(stringObject, typeof(AppHistoryHandler), Application.EXTRA_TYPES) as AppHistoryHandler;
                    }
                }
                catch
                {
                    // KEEP EMPTY...
                }
                finally
                {
                    if (streamIn != null)
                    {
                        streamIn.Close();
                        streamIn = null;
                    }
                }
            }
            if (AppHistory == null) { AppHistory = new AppHistoryHandler(); }
            // Empty histories are removed whether the handler was loaded or newly created.
            AppHistory.RemoveEmptyHistories();
            #endregion
            #region CUSTOMDB HISTORY
            if (File.Exists(Path.Combine(SystemSettings.ResolvedUserDir, "CustomDBFolderHistory.xml")))
            {
                try
                {
                    using (streamIn = new StreamReader(Path.Combine(SystemSettings.ResolvedUserDir, "CustomDBFolderHistory.xml")))
                    {
                        string stringObject = streamIn.ReadToEnd();
                        CustDBFolderHistory = OAAppFrame.Common.XMLFunctions.StringToObject(stringObject, typeof(CustomDBFolderHistoryHandler), Application.EXTRA_TYPES) as CustomDBFolderHistoryHandler;
                    }
                }
                catch
                {
                    // KEEP EMPTY...
                }
                finally
                {
                    if (streamIn != null)
                    {
                        streamIn.Close();
                        streamIn = null;
                    }
                }
            }
            if (CustDBFolderHistory == null) { CustDBFolderHistory = new CustomDBFolderHistoryHandler(); }
            // Runs after the history is guaranteed non-null, because the cleanup asks that history
            // for candidate folders.
            CleanupCustomDBFolders();
            #endregion

            #region POOL HANDLING
            // Unlike the histories, this file is read without EXTRA_TYPES. Any failure, including
            // a null result that makes SetupAfterLoad throw, replaces the handler with a new one,
            // and SetupAfterLoad runs only for a successfully loaded one.
            if (File.Exists(Path.Combine(SystemSettings.ResolvedUserDir, "ResourcePools.xml")))
            {
                try
                {
                    streamIn = new StreamReader(Path.Combine(SystemSettings.ResolvedUserDir, "ResourcePools.xml"));
                    string stringObject = streamIn.ReadToEnd();
                    streamIn.Close();
                    PoolHandler = OAAppFrame.Common.XMLFunctions.StringToObject(stringObject, typeof(ResourcePoolHandler)) as ResourcePoolHandler;
                    PoolHandler.SetupAfterLoad();
                }
                catch
                {
                    PoolHandler = new ResourcePoolHandler();
                }
                finally
                {
                    if (streamIn != null)
                    {
                        streamIn.Close();
                        streamIn = null;
                    }
                }
            }
            if (PoolHandler == null) { PoolHandler = new ResourcePoolHandler(); }
            // The test-data folder is set as read-only root for both a loaded and a new handler.
            PoolHandler.SetupReadonlyRootFolders(new string[] { SystemSettings.ResolvedTestDataDir });
            #endregion

            #region SAVE
            // save
            Save();
            #endregion

            #region LICENSE KEY
            // The Save() call just above has already written the histories and pools, so a license
            // failure below leaves those files updated. The vendor key registry is loaded once per
            // process; its exception is turned into an OAException by RegisterCheckFailed.
            if (!VendorKeyRegistry.IsLoaded)
            {
                try
                {
                    VendorKeyRegistry.Load(Path.Combine(Application.ApplicationStartupPath, "dorvitecNativeCore.dll"));
                }
                catch (VendorKeyRegistryException ex)
                {
                    throw RegisterCheckFailed(ex);
                }
            }
            #region APPLICATION
            // appLic-files in OA-root / appLicenses (and not in /repository)
            string[] files = Directory.GetFiles(Application.ApplicationStartupPath, "*" + Application.ApplicationLicenseFileExtension);
            // The startup folder is searched first and the license folder only when the startup
            // folder has none. Zero files throws NoLicenseException and more than one throws
            // MultipleLicenseException. Example: two license files in the startup folder fail even
            // if the license folder holds exactly one.
            if (files.Length == 0)
            {
                files = Directory.GetFiles(SystemSettings.ResolvedApplicationLicenseDir, "*" + Application.ApplicationLicenseFileExtension);
            }
            if (files.Length == 0)
            {
                throw new NoLicenseException(Application.LanguageHandler.AllText.Messages.Errors.T_NoProgramLicense, 0, null);
            }
            if (files.Length > 1)
            {
                throw new MultipleLicenseException(Application.LanguageHandler.AllText.Messages.Errors.T_MultipleProgramLicenses, 0, null);
            }
            try
            {
                // Any constructor failure is rethrown as an OAException with the same message,
                // code 100 and no inner exception.
                this.ApplicationLicense = new ApplicationLicenseHandler(files[0], Application.LanguageHandler);
            }
            catch (Exception ex)
            {
                throw new OAException(ex.Message, 100, null);
            }
            // MCP settings are looked up in the folder of the license file actually chosen, either
            // the startup or the license folder.
            LoadMcpSettings(Path.GetDirectoryName(Path.GetFullPath(files[0])));

            // The directory is passed as a delegate so that an exception while reading the setting
            // is caught inside the cleanup instead of stopping startup.
            RemoveObsoleteVendorCertificates(() => SystemSettings.ResolvedVendorCertificatesDir);

            #endregion APPLICATION
            #region TEMPLATE
            // tmplLic-files in the template license directory
            TemplateLicenses = new TemplateLicenseHandler(
                        this,
                        UserSettings.DeveloperVendorKeyFilename,
                        SystemSettings.ResolvedTemplateLicenseDir);
            // A rejected vendor key clears the stored filename in memory only, since the user
            // settings were saved earlier, and adds an error message formatted with code 7301.
            if (TemplateLicenses.VendorKeyRejected)
            {
                UserSettings.DeveloperVendorKeyFilename = string.Empty;
                InitLicenseErrors.Add(
                    string.Format(
                            Application.LanguageHandler.AllText.Messages.Errors.T1_VendorKeyNotSupported,
                            7301));
            }

            // Legacy signatures are read from the repository folder under the startup path.
            LegacySignatures = LegacySignatureHandler.Load(
                LegacySignatureHandler.DirectoryOf(
                    ApplicationStartupPath,
                    SystemSettings.RepositorySubDir));
            // Problem code 7214 maps to the "file not used" text; every other code maps to the
            // "folder has no files" text. Both are formatted with the problem's path and code.
            InitLegacyListErrors = LegacySignatures.LoadProblems
                .Select(problem => problem.ErrorCode == 7214
                    ? string.Format(
                        Application.LanguageHandler.AllText.Messages.Errors.T2_StartupFileNotUsed,
                        problem.Path,
                        problem.ErrorCode)
                    : string.Format(
                        Application.LanguageHandler.AllText.Messages.Errors.T2_StartupFolderNoFiles,
                        problem.Path,
                        problem.ErrorCode))
                .ToList();

            // A missing or empty template license set only adds a warning with the full path of
            // the template license folder; startup continues.
            if (TemplateLicenses.LicenseKey == null || TemplateLicenses.LicenseKey.Count == 0)
            {
                InitLicenseErrors.Add(string.Format(Application.LanguageHandler.AllText.Messages.Warnings.T1_StartupAppLicenseIssues, Path.GetFullPath(SystemSettings.ResolvedTemplateLicenseDir)));
            }
            #endregion TEMPLATE
            #endregion LICENSE KEY

            // Only on Windows. A registration failure throws and ends InitApplication after all
            // earlier steps have taken effect.
            if (EnvironmentHelper.IsOSPlatform_Windows)
            {
                Do_WindowsFileAssociation();
            }

            // Every failure above surfaces as an exception, so reaching this point means success.
            return true;
        }

        /// <summary>
        /// Returns the exception for the caller to throw; the message carries the registry's error
        /// code and file path.
        /// </summary>
        private static OAException RegisterCheckFailed(VendorKeyRegistryException ex)
        {
            return new OAException(
                string.Format(
                        Application.LanguageHandler.AllText.Messages.Errors.T2_ProgramFileNotUsable,
                        ex.ErrorCode,
                        ex.FilePath),
                100, null);
        }

        /// <summary>
        /// Registers the project extension with a display name, an icon under repository/icons, and
        /// an "open" command that quotes both the executable path in the startup folder and the
        /// "%1" argument. Registration is skipped when IsUpToDate reports true. Any failure in the
        /// check or in Create becomes an OAException with no inner exception.
        /// </summary>
        private void Do_WindowsFileAssociation()
        {
            var fileAssociation = new FileAssociationHandler();
            fileAssociation.Extension = Application.ProjectFileExtension;
            fileAssociation.FullName = Application.ApplicationName;
            fileAssociation.ProperName = "dorvitec openAnalyzerX Project";
            fileAssociation.IconPath = Path.Combine(Application.ApplicationStartupPath, "repository", Application.IconsSubDir, "Application.ico");
            fileAssociation.AddCommand("open", "\"" + Path.Combine(Application.ApplicationStartupPath, "OpenAnalyzerX.exe") + "\" \"%1\"");
            try
            {
                Application.ApplicationLogger.Info("Do_WindowsFileAssociation(): CHECK...");
                if (!fileAssociation.IsUpToDate())
                {
                    Application.ApplicationLogger.Info("Do_WindowsFileAssociation() CREATE...");
                    fileAssociation.Create();
                }
            }
            catch
            {
                throw new OAException(Application.LanguageHandler.AllText.Messages.Errors.T_CouldNotRegisterExtension, 100, null);
            }
        }
        /// <summary>
        /// Asks the history for folders past the configured minimum age in days. Each one is
        /// renamed in its parent with a "__" prefix and then deleted recursively, for example
        /// C:\db\P1 becomes C:\db\__P1. If the move fails, for instance because __P1 already exists
        /// or the folder is locked, nothing is deleted and only a warning is logged. Folders that
        /// no longer exist are skipped.
        /// </summary>
        private void CleanupCustomDBFolders()
        {
            try
            {
                List<string> cleanupFolders = CustDBFolderHistory.GetCleanupCustomDBFolders(SystemSettings.DeleteCustomDBFoldersOlderThanMinDays);
                if (cleanupFolders == null || cleanupFolders.Count == 0)
                {
                    return;
                }
                foreach (string folder in cleanupFolders)
                {
                    try
                    {
                        if (!Directory.Exists(folder))
                        {
                            continue;
                        }

                        ApplicationLogger.Info($"CleanupCustomDBFolder... {folder}");
                        string tmpTargetDir = Path.Combine(Path.GetDirectoryName(folder), "__" + Path.GetFileName(folder));
                        Directory.Move(folder, tmpTargetDir);
                        if (Directory.Exists(tmpTargetDir))
                        {
                            Directory.Delete(tmpTargetDir, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.Warn(ex, "CleanupCustomDBFolder failed for '{0}'", folder);
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Warn(ex, $"CleanupCustomDBFolders failed to load cleanup candidates");
            }
        }

        /// <summary>Load the specified language from disk.</summary>
        public static LanguageHandler LoadLanguage(string languagePath, string languageID)
        {
            // Deserializes the file as UTF-8 and stamps LoadedLanguage with the given ID. It then
            // lists top-level .xml files beside it whose trimmed base name is exactly two
            // uppercase letters and adds each name in lower case to AvailableLanguages. "DE.xml"
            // adds "de", while "de.xml" and "DE_old.xml" are skipped. Errors while scanning are
            // ignored; errors while deserializing propagate to the caller.
            StreamReader streamIn = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LanguageHandler));
                streamIn = new StreamReader(languagePath, Encoding.UTF8);
                var langHandler = (serializer.Deserialize(streamIn) as LanguageHandler);
                streamIn.Close();
                streamIn.Dispose();
                langHandler.LoadedLanguage = languageID;
                if (File.Exists(languagePath) && Directory.Exists(Path.GetDirectoryName(languagePath)))
                {
                    try
                    {
                        // Case-sensitive here, unlike the IgnoreCase pattern used by
                        // SaveOtherLanguages.
                        var filenameRegex = new Regex(@"^[A-Z]{2}$");
                        DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(languagePath));
                        foreach (var languageFile in di.GetFiles("*.xml", SearchOption.TopDirectoryOnly))
                        {
                            var fName = Path.GetFileNameWithoutExtension(languageFile.FullName).Trim();
                            if (filenameRegex.IsMatch(fName))
                            {
                                langHandler.AvailableLanguages.Add(fName.ToLower());
                            }
                        }
                    }
                    catch
                    {
                        //ingore
                    }
                }

                return langHandler;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamIn != null)
                {
                    streamIn.Close();
                }
            }
        }

        /// <summary>
        /// Pre-increment, so the first call returns 1, then 2, and so on within a process.
        /// </summary>
        public static long GetNextID()
        {
            return ++_CurrentID;
        }

        #region MCP LICENSE AND SETTINGS
        /// <summary>
        /// Null until LoadMcpSettings runs during the license step of InitApplication.
        /// </summary>
        public McpLicenseHandler McpLicenses { get; private set; } = null;

        // Derives the MCP activation from the .oamlx grant and loads the optional operator defaults from McpConfig.xml in the
        // startup folder. A valid grant switches the MCP server and its service registration on and sets its data classes.
        // Without a grant nothing is read. The resulting settings are written to <user-dir>\McpConfig.xml.new.
        private void LoadMcpSettings(string licenseDirectory)
        {
            // An unlicensed result returns at once, before McpConfig.xml.new is written, and
            // leaves SystemSettings.Mcp untouched.
            this.McpLicenses = McpLicenseHandler.Load(licenseDirectory);
            if (!this.McpLicenses.IsMcpLicensed)
            {
                return;
            }

            // Stays true when McpConfig.xml is absent, so the enable flags below are then set on
            // whatever MCP settings SystemSettings already holds.
            bool success = true;
            string mcpConfigPath = Path.Combine(ApplicationStartupPath, "McpConfig.xml");
            if (File.Exists(mcpConfigPath))
            {
                try
                {
                    var xs = new XmlSerializer(typeof(McpSettings));
                    using (var streamIn = new StreamReader(mcpConfigPath))
                    {
                        // A null deserialization result is turned into an exception so it takes
                        // the same recovery path as a parse error.
                        this.SystemSettings.Mcp = (xs.Deserialize(streamIn) as McpSettings)
                            ?? throw new InvalidDataException("McpConfig.xml holds no MCP settings.");
                        ApplicationLogger.Info("McpConfig.xml read from '" + mcpConfigPath + "'.");
                    }
                }
                catch (Exception ex)
                {
                    // A broken file replaces the MCP settings with a new object and sets success
                    // to false, so the enable flags and data classes below are not applied.
                    this.SystemSettings.Mcp = new McpSettings();
                    success = false;
                    ApplicationLogger.Error(ex, "McpConfig.xml could not be read, MCP stays off until the file is repaired: '" + mcpConfigPath + "'.");
                }
            }

            if (success)
            {
                this.SystemSettings.Mcp.EnableMcpServer = true;
                this.SystemSettings.Mcp.EnableMcpServiceRegistration = true;
                // The data classes from the licenses replace any value read from the file.
                this.SystemSettings.Mcp.McpAllowedDataClasses = this.McpLicenses.AllowedDataClasses;
                ApplicationLogger.Info("MCP data classes from the licenses: " + this.SystemSettings.Mcp.McpAllowedDataClasses + ".");
            }

            // shows exactly what a startup parameter file has to carry in its system settings
            try
            {
                // Written after either outcome, including the reset settings after a read error. A
                // write failure is only logged as a warning.
                var xsChanged = new XmlSerializer(typeof(McpSettings));
                using (var streamOut = new StreamWriter(Path.Combine(SystemSettings.ResolvedUserDir, "McpConfig.xml.new"), false, System.Text.Encoding.UTF8))
                {
                    xsChanged.Serialize(streamOut, this.SystemSettings.Mcp);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Warn(ex, "McpConfig.xml.new could not be written to the user directory.");
            }
        }
        #endregion MCP LICENSE AND SETTINGS

        #region SAVE CONFIGURATION
        /// <summary>
        /// Needs ApplicationStartupPath set. Overwrites SystemConfig.xml.new in the user folder as
        /// UTF-8; serialization and IO errors propagate to the caller.
        /// </summary>
        public void SaveSystemSettingsNew()
        {
            Directory.SetCurrentDirectory(Application.ApplicationStartupPath);
            StreamWriter streamOut = null;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(SystemSettings));
                streamOut = new StreamWriter(Path.Combine(SystemSettings.ResolvedUserDir, "SystemConfig.xml.new"), false, System.Text.Encoding.UTF8);
                xs.Serialize(streamOut, SystemSettings);
                streamOut.Close();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamOut != null)
                {
                    streamOut.Close();
                    streamOut = null;
                }
            }
        }

        /// <summary>
        /// The target file name is fixed as UserConfig_v1_5.xml and is overwritten on every call;
        /// errors propagate.
        /// </summary>
        public void SaveUserSettings()
        {
            Directory.SetCurrentDirectory(Application.ApplicationStartupPath);
            StreamWriter streamOut = null;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(UserSettings));
                streamOut = new StreamWriter(Path.Combine(SystemSettings.ResolvedUserDir, "UserConfig_v1_5.xml"), false, System.Text.Encoding.UTF8);
                xs.Serialize(streamOut, UserSettings);
                streamOut.Close();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamOut != null)
                {
                    streamOut.Close();
                    streamOut = null;
                }
            }
        }

        /// <summary>
        /// Writes in a fixed order: app history, custom-DB history, then resource pools. An
        /// exception stops the sequence, so later files are not written. Otherwise the result is
        /// true.
        /// </summary>
        public bool Save()
        {
            Directory.SetCurrentDirectory(Application.ApplicationStartupPath);
            this.SaveAppHistory();
            this.SaveCustomDBFolderHistory();
            this.SaveResourcePools();
            return true;
        }

        /// <summary>
        /// Returns true once per version: when the flag file for the current version is absent, it
        /// creates that file. It returns false if the flag folder setting or the version is blank,
        /// if the folder cannot be created, or if the flag already exists. A failure writing the
        /// flag file propagates.
        /// </summary>
        public bool IsFirstVersionLaunch()
        {
            if (string.IsNullOrWhiteSpace(this.SystemSettings.ResolvedApplicationVersionFlagDir) || string.IsNullOrWhiteSpace(Application.ApplicationVersion))
            {
                return false;
            }
            var versionFlagDir = this.SystemSettings.ResolvedApplicationVersionFlagDir.Trim();
            try
            {
                if (!Directory.Exists(versionFlagDir))
                {
                    Directory.CreateDirectory(versionFlagDir);
                }
            }
            catch
            {
                // ignore
            }
            if (!Directory.Exists(versionFlagDir))
            {
                return false;
            }
            var versionFilename = string.Format("OA_VersionFlag_{0}", Application.ApplicationVersion.Trim());
            var versionFlagPath = Path.Combine(versionFlagDir, versionFilename);
            DirectoryInfo di = new DirectoryInfo(versionFlagDir);
            var versionFiles = di.GetFiles("OA_VersionFlag_*", SearchOption.TopDirectoryOnly);
            // Pruning starts only when more than three flag files exist. Example: with four files,
            // the current version's flag is kept, and the others are deleted only if their last
            // write is over 30 days old.
            if (versionFiles.Length > 3)
            {
                foreach (var vFile in versionFiles)
                {
                    try
                    {
                        if (versionFilename.Equals(vFile.Name))
                        {
                            continue;
                        }
                        // Both ticks are local times, so the age is measured in local wall-clock
                        // time.
                        var timeDiff = new TimeSpan(DateTime.Now.Ticks - vFile.LastWriteTime.Ticks);
                        if (timeDiff.TotalDays > 30.0)
                        {
                            File.Delete(vFile.FullName);
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }
            // An existing flag is left untouched, so its timestamp keeps the first launch.
            if (File.Exists(versionFlagPath))
            {
                return false;
            }
            using (StreamWriter sw = new StreamWriter(versionFlagPath, false))
            {
                sw.WriteLine(string.Format("Timestamp: {0}", DateTime.Now.ToString()));
                sw.WriteLine(string.Format("Version: {0}", Application.ApplicationVersion.Trim()));
            }
            return true;
        }

        /// <summary>
        /// Refreshes the history's folder dictionary before serializing, then overwrites
        /// CustomDBFolderHistory.xml; errors propagate.
        /// </summary>
        public void SaveCustomDBFolderHistory()
        {
            this.CustDBFolderHistory.RefreshCustomDBFolderDict();
            StreamWriter streamOut = null;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(CustomDBFolderHistoryHandler));
                streamOut = new StreamWriter(Path.Combine(SystemSettings.ResolvedUserDir, "CustomDBFolderHistory.xml"), false, System.Text.Encoding.UTF8);
                xs.Serialize(streamOut, CustDBFolderHistory);
                streamOut.Close();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamOut != null)
                {
                    streamOut.Close();
                    streamOut = null;
                }
            }
        }

        /// <summary>
        /// Overwrites AppHistory.xml in the user folder as UTF-8 without changing the current
        /// directory; errors propagate.
        /// </summary>
        public void SaveAppHistory()
        {
            StreamWriter streamOut = null;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(AppHistoryHandler));
                streamOut = new StreamWriter(Path.Combine(SystemSettings.ResolvedUserDir, "AppHistory.xml"), false, System.Text.Encoding.UTF8);
                xs.Serialize(streamOut, this.AppHistory);
                streamOut.Close();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamOut != null)
                {
                    streamOut.Close();
                    streamOut = null;
                }
            }
        }

        /// <summary>
        /// Overwrites ResourcePools.xml; InitApplication reads this file back on the next start.
        /// </summary>
        public void SaveResourcePools()
        {
            StreamWriter streamOut = null;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(ResourcePoolHandler));
                streamOut = new StreamWriter(Path.Combine(SystemSettings.ResolvedUserDir, "ResourcePools.xml"), false, System.Text.Encoding.UTF8);
                xs.Serialize(streamOut, PoolHandler);
                streamOut.Close();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamOut != null)
                {
                    streamOut.Close();
                    streamOut = null;
                }
            }
        }

        /// <summary>
        /// Copies each two-letter language file of the repository folder, except the loaded
        /// language, into the target folder as "&lt;LANG&gt;.xml.new". Example: loaded "de" with
        /// DE.xml, EN.xml and fr.xml gives EN.xml.new and FR.xml.new. A blank argument or missing
        /// folder returns silently. A file that fails to deserialize throws out of InitApplication.
        /// </summary>
        private static void SaveOtherLanguages(string loadedLanguage, string targetFolder, string languageFolder)
        {
            if (string.IsNullOrWhiteSpace(loadedLanguage) ||
                string.IsNullOrWhiteSpace(targetFolder) || !Directory.Exists(targetFolder.Trim()) ||
                string.IsNullOrWhiteSpace(languageFolder) || !Directory.Exists(languageFolder.Trim()))
            {
                return;
            }
            // Both sides are upper-cased so that "de" matches "DE.xml" and "de.xml".
            loadedLanguage = loadedLanguage.Trim().ToUpper();
            targetFolder = targetFolder.Trim();
            languageFolder = languageFolder.Trim();

            // do not overwrite langFile with a language translated during current startup!!!
            var langDI = new DirectoryInfo(languageFolder);
            var fileRegex = new Regex(@"^[A-Za-z]{2}\.xml$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            var xsSave = new XmlSerializer(typeof(LanguageHandler));
            foreach (var fi in langDI.GetFiles("*.xml", SearchOption.TopDirectoryOnly))
            {
                if (fileRegex.IsMatch(fi.Name))
                {
                    var lang = Path.GetFileNameWithoutExtension(fi.FullName).Trim().ToUpper();
                    if (!string.Equals(loadedLanguage, lang))
                    {
                        LanguageHandler otherLanguageHandler = null;
                        using (StreamReader srLang = new StreamReader(fi.FullName, System.Text.Encoding.UTF8))
                        {
                            otherLanguageHandler = xsSave.Deserialize(srLang) as LanguageHandler;
                        }
                        // A file that deserializes to null is skipped and gets no .new copy.
                        if (otherLanguageHandler != null)
                        {
                            using (StreamWriter streamOut = new StreamWriter(Path.Combine(targetFolder, lang + ".xml.new"), false, Encoding.UTF8))
                            {
                                xsSave.Serialize(streamOut, otherLanguageHandler);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>Save current language in UTF-8.</summary>
        private static bool SaveLanguage(LanguageHandler poMLHandler, string psFilename)
        {
            // Overwrites the target as UTF-8 and returns true; any failure propagates instead of
            // returning false.
            StreamWriter streamOut = null;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(LanguageHandler));
                streamOut = new StreamWriter(psFilename, false, Encoding.UTF8);
                xs.Serialize(streamOut, poMLHandler);
                streamOut.Close();
                return true;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamOut != null)
                {
                    streamOut.Close();
                    streamOut = null;
                }
            }
        }

        #endregion SAVE CONFIGURATION
        #region VENDOR KEY

        /// <summary>
        /// Gathers the configured certificate folder, three fixed subfolders of the roaming
        /// application-data folder, and repository/certificates under the startup path. It then
        /// deletes .vCert files from each one. All exceptions are swallowed.
        /// </summary>
        private static void RemoveObsoleteVendorCertificates(Func<string> configuredDirectory)
        {
            // Removes vendor certificate files left in the configured and the legacy locations.
            try
            {
                var directories = new List<string>();
                try
                {
                    // Invoking the delegate inside its own try means a failing setting skips only
                    // this folder.
                    directories.Add(configuredDirectory());
                }
                catch
                {
                    // ignore
                }

                var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (!string.IsNullOrWhiteSpace(appData))
                {
                    directories.Add(Path.Combine(appData, "dorvitec", "openAnalyzerX", "License", "Certificates"));
                    directories.Add(Path.Combine(appData, "dorvitec", "auditAnalyzer", "License", "Certificates"));
                    directories.Add(Path.Combine(appData, "dorvitec", "auditAnalyzer", "License", "Vendor"));
                }

                if (!string.IsNullOrWhiteSpace(Application.ApplicationStartupPath))
                {
                    directories.Add(Path.Combine(Application.ApplicationStartupPath, "repository", "certificates"));
                }

                foreach (var directory in directories)
                {
                    RemoveVendorCertificateFiles(directory);
                }
            }
            catch
            {
                // Cleanup must never block startup.
            }
        }

        /// <summary>
        /// A blank or missing folder is skipped. Only top-level files are checked, and the
        /// extension comparison ignores case: "a.VCERT" is deleted, while "a.vCert.bak", whose
        /// extension is ".bak", is kept.
        /// </summary>
        private static void RemoveVendorCertificateFiles(string directory)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
                {
                    return;
                }

                foreach (var file in Directory.GetFiles(directory, "*", SearchOption.TopDirectoryOnly))
                {
                    if (!string.Equals(Path.GetExtension(file), ".vCert", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                        // Ignore files that are locked or cannot be removed by the current user.
                    }
                }
            }
            catch
            {
                // Cleanup must never block startup.
            }
        }

        /// <summary>
        /// The key is loaded first; if LoadVendorKey throws, the filename is not stored. The new
        /// path is kept in memory only until SaveUserSettings runs.
        /// </summary>
        public void SetVendorKeyPath(string path)
        {
            this.TemplateLicenses.LoadVendorKey(path);
            this.UserSettings.DeveloperVendorKeyFilename = path;
        }

        #endregion VENDOR KEY

        #region FEATURES
        /// <summary>
        /// Overwrites the given file with the feature settings as UTF-8 and returns true; failures
        /// propagate.
        /// </summary>
        private static bool SaveFeatures(FeatureSettings poFeatureHandler, string psFilename)
        {
            StreamWriter streamOut = null;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(FeatureSettings));
                streamOut = new StreamWriter(psFilename, false, Encoding.UTF8);
                xs.Serialize(streamOut, poFeatureHandler);
                streamOut.Close();
                return true;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (streamOut != null)
                {
                    streamOut.Close();
                    streamOut = null;
                }
            }
        }
        #endregion FEATURES

        #region UPDATE CHECK
        /// <summary>
        /// Returns a formatted message with the new version number when the "app" element exists
        /// and reports a newer version than currentVersion; otherwise it returns null. Any
        /// exception is wrapped in an OAException with code 100 and the original as inner
        /// exception.
        /// </summary>
        public string CheckProgramVersion(string currentVersion)
        {
            OAXMasterHandler omHandler = new OAXMasterHandler();
            try
            {
                if (omHandler.ElementExists("app") && omHandler.IsNewVersionAvailable("app", currentVersion))
                {
                    string newVersion = omHandler.GetCurrentVersionNumber("app");
                    return string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_NewApplicationVersionAvailable, newVersion);
                }
            }
            catch (Exception ex)
            {
                throw new OAException(Application.LanguageHandler.AllText.Messages.Errors.T_ApplicationUpdateCheckFailed, 100, ex);
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Requires an NLog configuration with a rule named "OA"; FindRuleByName returning null
        /// would throw here. The same user flag turns on method tracing and the Trace-to-Fatal
        /// range; otherwise Info to Fatal is enabled. ReconfigExistingLoggers applies the change to
        /// loggers already created, such as ApplicationLogger.
        /// </summary>
        public void ConfigureTraceLogging()
        {
            #region SET UP LOGGING

            bool isDebug = UserSettings.ActivateTraceLog;
            OAAppFrame.Logging.ActivateMethodTrace = isDebug;

            if (UserSettings.ActivateTraceLog)
            {
                var nLogInfoTarget = LogManager.Configuration.FindTargetByName("InfoLog") as NLog.Targets.Wrappers.AutoFlushTargetWrapper;
                if (nLogInfoTarget != null)
                {
                    nLogInfoTarget.Condition = "level >= LogLevel.Info"; // use custom level-condition for info-log to avoid files with only one line 
                }

                LogManager.Configuration.FindRuleByName("OA").EnableLoggingForLevels(LogLevel.Trace, LogLevel.Fatal);
            }
            else
            {
                LogManager.Configuration.FindRuleByName("OA").EnableLoggingForLevels(LogLevel.Info, LogLevel.Fatal);
            }
            LogManager.ReconfigExistingLoggers();
            #endregion
        }
    }
}
