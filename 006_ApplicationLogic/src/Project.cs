/*
 * Holds one open project: the node tree, the project-level parameter and result selections, result
 * layouts and export setups, and the backup files each node has registered, all tied to a
 * per-session working database on disk. SaveProject serializes the object to XML and writes it,
 * together with a metadata entry and the backup files, into a password-set zip at
 * ProjectSaveFilePath. LoadProject reverses this: it checks the metadata versions, converts older
 * project XML, opens a fresh database directory and extracts the backup files into it. A lock file
 * next to the project file, kept open through one static handle, marks the project as in use. An
 * in-memory snapshot of the serialized state lets BuildFromSnapshot, ClearForSnapshotRestore and
 * CompleteSnapshotRestore rebuild a Project that shares this database, while backup files the
 * snapshot still claims are parked in a snapshot directory instead of being deleted.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Results.ResultRestore;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.DataObjects.Layouts;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Helper;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using NLog;
using OAAppFrame;
using OAAppFrame.Common;
using OAAppFrame.GeneralTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;


namespace ApplicationLogic
{
    /// <summary>
    /// XML serialization writes the public read/write members that are not marked XmlIgnore. The
    /// runtime wiring (application, database, observer, highlights, culture object, save path) is
    /// rebuilt after deserialization by ApplyStateAfterDeserialize, OpenDatabase and
    /// RebuildNodesAfterLoad.
    /// </summary>
    [Serializable]
    public class Project
    {
        /// <summary>
        /// Static, so the instance methods and the static lock-file and legacy-cleanup helpers all
        /// log under the same "Project" logger name.
        /// </summary>
        private static readonly Logger _Logger = LogManager.GetLogger("Project");

        /// <summary>
        /// handler to keep track of any changes
        /// </summary>
        [XmlIgnore]
        public ProjectDataObserver DataObserver;

        /// <summary>
        /// Format version of the serialized project XML, written into the metadata on every save.
        /// On load, a stored version that compares as different makes ProjectConverter run the
        /// conversion steps from the stored version up to this one before the XML is deserialized.
        /// </summary>
        public static string ProjectVersion = "1.2";


        /// <summary>
        /// GetDataFolderName("Demo") gives "~Demo". Both the per-project data directory next to the
        /// file and the per-session folders under a database root are named with this prefix.
        /// </summary>
        public const string DATA_FOLDER_PREFIX = "~";

        /// <summary>
        /// Backing field of NodeSetVersion. It is read with Volatile.Read and bumped with
        /// Interlocked.Increment, so a reader on another thread sees the newest count without
        /// taking a lock.
        /// </summary>
        [XmlIgnore]
        private int _nodeSetVersion;

        /// <summary>
        /// Appended as "|" plus this value to the plain password before hashing.
        /// SetPasswordProtection and DoesPasswordMatch must build the hashed string the same way,
        /// or a stored hash never matches again.
        /// </summary>
        [XmlIgnore]
        private string _pwSalt = "<password-salt>";

        /// <summary>
        /// Display names of nodes whose frozen state DiscardFrozenStateWithoutBackup took back. It
        /// is overwritten on load, on each save and at the end of a snapshot restore, so it only
        /// describes the most recent of these runs.
        /// </summary>
        [XmlIgnore]
        public List<string> DiscardedFrozenStates { get; set; } = [];

        /// <summary>
        /// Old node id to new node id. AddNodeIdReplacements uses TryAdd, so the first mapping
        /// recorded for an old id wins until ClearNodeIDReplacementDict empties the dictionary.
        /// </summary>
        [XmlIgnore]
        private Dictionary<string, string> _nodeIdReplacementDict = new Dictionary<string, string>();

        // Parameter
        public SerializableDictionary<String, ParameterCustomization> ProjectParameterCustomizations;

        /// <summary>
        /// Guards the static lock-file handle. Because the handle is static, the process holds at
        /// most one project lock file open at a time, and LockProject releases any earlier handle
        /// before taking the new one.
        /// </summary>
        private static readonly object _lockFileHandleLock = new object(); // never serialized
        [XmlIgnore]
        private static FileStream? _lockFileHandle;

        /// <summary>
        /// Holds the SHA-512 string of the password plus salt, not the password itself. It is a
        /// public read/write property, so the hash travels in the serialized project and in
        /// snapshots.
        /// </summary>
        public string Password {  get; set; }
        /// <summary>
        /// Protection is nothing more than the presence of a non-empty stored hash; setting
        /// Password to null or empty lifts it.
        /// </summary>
        public bool IsPasswordProtected { get => !String.IsNullOrEmpty(Password); }

        [XmlIgnore]
        public ProjectConversionInfo ProjConvInfo { get; set; }

        [XmlIgnore]
        public NodeHighlight Highlight { get; set; }

        [XmlIgnore]
        public NodeHighlight HighlightTarget { get; set; }

        [XmlIgnore]
        public NodeHighlight FocusHighlight { get; set; }

        /// <summary>
        /// SaveProject stamps the current license user here just before serialization, so the file
        /// records who last saved it.
        /// </summary>
        public string LastSaveUserName { get; set; } = string.Empty;
        /// <summary>
        /// Ticks of the local time at the last save, stamped with LastSaveUserName; -1 is the value
        /// of a project that has never been saved.
        /// </summary>
        public long LastSaveTicks { get; set; } = -1;

        /// <summary>
        /// Taken from the zip metadata entry, not from the project XML, through
        /// ApplyStateAfterDeserialize; BuildFromSnapshot hands it on to the rebuilt project.
        /// </summary>
        [XmlIgnore]
        public string CreatedUnderProgramVersion { get; private set; }
        /// <summary>
        /// Also read from the metadata at load. On save the value written to the metadata is
        /// recomputed from the node tree by GetMinimalRequiredProgramVersion, not taken from here.
        /// </summary>
        [XmlIgnore]
        public string MinimalProgramVersionRequired { get; private set; }

        /// <summary>
        /// Derived from the file name without extension: "C:\p\Demo.oax" gives "Demo". Being
        /// read-only, it is not written by XML serialization.
        /// </summary>
        public string ProjectName
        {
            get { return Path.GetFileNameWithoutExtension(ProjectSaveFilePath); }
        }

        /// <summary>
        /// The file SaveProject writes. SaveProjectAs and ExportProjectForVersion switch it to
        /// another path for the duration of a save and put the old value back when they need to.
        /// </summary>
        [XmlIgnore]
        public string ProjectSaveFilePath { get; set; }


        /// <summary>
        /// Used both for the session folders under a database root and for the per-project data
        /// directory.
        /// </summary>
        public static string GetDataFolderName(string name)
        {
            return DATA_FOLDER_PREFIX + name;
        }

        /// <summary>
        /// "C:\p\Demo.oax" gives "C:\p\~Demo". Without a custom database root, this is where
        /// SaveProjectAs moves the database and where LoadProject opens it.
        /// </summary>
        public static string GetProjectDataDirectory(string projectSaveFilePath)
        {
            return Path.Combine(
                Path.GetDirectoryName(projectSaveFilePath),
                GetDataFolderName(Path.GetFileNameWithoutExtension(projectSaveFilePath)));
        }

        /// <summary>
        /// The database root is created as a hidden directory through the database handler; the
        /// backup and tmp directories recreated by EnsureDatabaseDirectories are plain ones.
        /// </summary>
        private static void CreateDataDirectory(string path)
        {
            global::Database.DatabaseHandler.CreateHiddenDirectory(path);
        }

        /// <summary>
        /// Replaced by every OpenDatabase call. A project built by BuildFromSnapshot receives this
        /// same instance, which ClearForSnapshotRestore checks by reference.
        /// </summary>
        [XmlIgnore]
        public DatabaseWrapper.DatabaseWrapper Database { get; private set; }

        [XmlIgnore]
        public Application Application { get; private set; }

        /// <summary>
        /// Keyed by the node's local id, as GetAppNode looks it up. CleanProjectData treats a
        /// ProjectData key missing from this dictionary as a removed node whose files may go.
        /// </summary>
        [XmlIgnore]
        public Dictionary<String, AppNodeHandler> AppNodes { get; private set; }

        /// <summary>
        /// Monotoner Zähler, der sich bei jeder Änderung der Knoten-Menge ändert.
        /// </summary>
        [XmlIgnore]
        public int NodeSetVersion => Volatile.Read(ref _nodeSetVersion);

        /// <summary>
        /// Callers compare NodeSetVersion before and after to detect a change of the node set;
        /// Interlocked.Increment wraps from int.MaxValue to int.MinValue, so only inequality is
        /// meaningful, not order.
        /// </summary>
        public void MarkNodeSetChanged()
        {
            Interlocked.Increment(ref _nodeSetVersion);
        }



        /// <summary>
        /// Liefert die Arbeitskultur des Projekts. Wird kein Projekt-Kulturname gesetzt,
        /// gilt die Startkultur der Applikation.
        /// </summary>
        [XmlIgnore]
        public CultureInfo ProjectCultureInfo { get; private set; }
        /// <summary>
        /// Serialized culture name. After load, ApplyStateAfterDeserialize passes it to
        /// SetCultureInfo, which sets ProjectCultureInfo; an empty name means the application's
        /// startup culture applies.
        /// </summary>
        public string ProjectCultureInfoName { get; set; } = string.Empty;

        /// <summary>
        /// Projektweites Arbeitsverzeichnis für Konverter und andere externe Prozesse.
        /// Relative Werte werden nicht weiter transformiert und hängen damit effektiv vom
        /// aktuellen Prozess-Arbeitsverzeichnis ab.
        /// </summary>
        public string ProjectWorkingDirectory { get; set; }



        /// <summary>
        /// Private, so XML serialization skips it; undo entries live only in memory.
        /// CaptureSnapshot hands it to the snapshot and BuildFromSnapshot registers the snapshot's
        /// entries on the rebuilt project.
        /// </summary>
        private readonly Dictionary<string, Apps.AppTakeOverUndo> _AppTakeOverUndos = new();

        /// <summary>
        /// Duplicates are kept out by List.Contains in AddProjectParameter, which relies on the
        /// reference's equality. References that validate as ReferenceInvalid are pruned on every
        /// save.
        /// </summary>
        public List<ParameterReference> ProjectParameters { get; set; }


        /// <summary>
        /// Pruned on save the same way by CleanProjectResults. GetExportPathConflicts reads the
        /// file paths of these results.
        /// </summary>
        public List<PropertyReference> ProjectResults { get; set; }

        /// <summary>
        /// Keyed by the reference string trimmed and lower-cased, so " Node1;Sum " and "node1;sum"
        /// share one layout. Every accessor normalizes the key the same way.
        /// </summary>
        public SerializableDictionary<String, ResultLayoutDataObject> ProjectResultLayoutDict { get; set; }

        /// <summary>
        /// Keyed by the reference's ToString() exactly as returned, without the trimming and
        /// lower-casing used for layouts, so a key from one dictionary cannot be used to look up
        /// the other.
        /// </summary>
        public SerializableDictionary<String, ProjectResultExportSetupBase> ProjectResultExportDict { get; set; }

        /// <summary>
        /// Node id to the file names that node keeps in the database backup directory.
        /// CleanProjectData prunes it before a save, and CleanupObsoleteBackupFilesZip keeps every
        /// zip entry it still names.
        /// </summary>
        public SerializableDictionary<String, HashSet<String>> ProjectData { get; set; }




        /// <summary>
        /// Besides restore work, it registers backup files that CleanProjectData,
        /// CleanupObsoleteBackupFilesZip and CaptureSnapshot must treat as still needed; its IsBusy
        /// flag blocks snapshots and clearing.
        /// </summary>
        public ResultRestoreHandler ResultRestore { get; set; }

        /// <summary>
        /// The most recent state of this project that was held as an object — not a file. It is
        /// what every restore works against. <see langword="null"/> until
        /// <see cref="CaptureSnapshot"/> has been called once.
        /// </summary>
        [XmlIgnore]
        public ProjectSnapshot? Snapshot { get; private set; }

        /// <summary>
        /// Registriert in-memory-Undo für eine frisch in einem unsaved Project angelegte App.
        /// </summary>
        public void SetAppTakeOverUndo(string localId, Apps.AppTakeOverUndo undo)
        {
            // Null or empty input is ignored; a second registration for the same id replaces the
            // first.
            if (string.IsNullOrEmpty(localId) || undo == null) return;
            _AppTakeOverUndos[localId] = undo;
        }

        /// <summary>
        /// Liefert den registrierten <see cref="Apps.AppTakeOverUndo"/> für die App mit der
        /// gegebenen LocalId. <c>false</c> wenn nicht vorhanden.
        /// </summary>
        public bool TryGetAppTakeOverUndo(string localId, out Apps.AppTakeOverUndo undo)
        {
            // The out value is set to null first, so it is defined even on the early return for an
            // empty id.
            undo = null;
            if (string.IsNullOrEmpty(localId)) return false;
            return _AppTakeOverUndos.TryGetValue(localId, out undo);
        }

        /// <summary>
        /// True wenn ein in-memory-Undo für die LocalId registriert ist.
        /// </summary>
        public bool HasAppTakeOverUndo(string localId)
        {
            // The found undo is discarded; only the outcome of the lookup is returned.
            return TryGetAppTakeOverUndo(localId, out _);
        }

        /// <summary>
        /// Entfernt den in-memory-Undo für eine App.
        /// </summary>
        public void RemoveAppTakeOverUndo(string localId)
        {
            // Removing an id that has no entry is a no-op for Dictionary.Remove.
            if (string.IsNullOrEmpty(localId)) return;
            _AppTakeOverUndos.Remove(localId);
        }

        /// <summary>
        /// Root of the node tree. CanCaptureSnapshot needs it to have children, and
        /// GetMinimalRequiredProgramVersion walks the tree from here.
        /// </summary>
        public RootNodeHandler RootNode { get; set; }
        public TableLayoutStore TableLayoutStore { get; set; }

        /// <summary>
        /// Stores SHA512(pw + "|" + salt). A null or empty pw leaves the current hash as it is; it
        /// does not lift protection, which only RemovePasswordProtection does.
        /// </summary>
        public void SetPasswordProtection(string pw)
        {
            if (!string.IsNullOrEmpty(pw))
            {
                Password = ApplicationLogic.Helper.StringHelper.GetSHA512String(pw + string.Format("|{0}", _pwSalt));
            }
        }

        /// <summary>
        /// Requires the current password: an unprotected project or a wrong password returns false
        /// and changes nothing.
        /// </summary>
        public bool RemovePasswordProtection(string pw)
        {
            if (IsPasswordProtected && DoesPasswordMatch(pw))
            {
                Password = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// An unprotected project accepts any input, including null. A protected one rejects null
        /// or empty input before hashing, otherwise it hashes pw with the salt and compares the two
        /// strings ordinally.
        /// </summary>
        public bool DoesPasswordMatch(string pw)
        {
            if (!IsPasswordProtected) { return true; }
            return !string.IsNullOrEmpty(pw)
                && string.Equals(Password, ApplicationLogic.Helper.StringHelper.GetSHA512String(pw + string.Format("|{0}", _pwSalt)));
        }

        /// <summary>
        /// Null or empty maps are ignored; pairs with a blank old or new id are skipped.
        /// </summary>
        public void AddNodeIdReplacements(Dictionary<string, string> IDMap)
        {
            if (IDMap == null || IDMap.Count == 0) { return; }
            foreach (string oldId in IDMap.Keys)
            {
                if (!string.IsNullOrWhiteSpace(oldId) && !string.IsNullOrWhiteSpace(IDMap[oldId]))
                {
                    // TryAdd keeps an existing mapping for the same old id, so the first
                    // replacement recorded wins.
                    _nodeIdReplacementDict.TryAdd(oldId, IDMap[oldId]);
                }
            }
        }

        public void ClearNodeIDReplacementDict()
        {
            _nodeIdReplacementDict.Clear();
        }

        /// <summary>
        /// Null means "no replacement known", so callers can keep the old id; a blank oldID also
        /// gives null.
        /// </summary>
        public string GetNodeIDReplacement(string oldID)
        {
            if (_nodeIdReplacementDict != null && !string.IsNullOrWhiteSpace(oldID) && _nodeIdReplacementDict.ContainsKey(oldID))
            {
                return _nodeIdReplacementDict[oldID];
            }
            return null;
        }

        // Used by deserializer
        protected Project()
        {
            // Only initial work that isn't "amendable". 
            // Anything that is amendable and could be changed for the modified class version does not go here, but in the OnDeserialize function!

            AppNodes = new Dictionary<string, AppNodeHandler>();
            // The parameterless constructor runs before XML deserialization sets members, so
            // collections missing from an older file still exist afterwards instead of being null.
            ProjectParameters = new List<ParameterReference>();
            ProjectParameterCustomizations = new SerializableDictionary<String, ParameterCustomization>();

            ProjectResults = new List<PropertyReference>();
            ProjectResultLayoutDict = new SerializableDictionary<String, ResultLayoutDataObject>();
            ProjectResultExportDict = new SerializableDictionary<String, ProjectResultExportSetupBase>();
            ProjectData = new SerializableDictionary<String, HashSet<String>>();

            // Root node
            RootNode = new RootNodeHandler(this);

            // Table layout store
            TableLayoutStore = new TableLayoutStore();

            // The observer is XmlIgnore, so each instance starts with an empty one; LoadProject
            // and SaveProject fill it from the backup directory.
            DataObserver = new ProjectDataObserver();

            // Replaced by the deserialized handler when the XML contains one; a new project keeps
            // this empty handler.
            ResultRestore = new ResultRestoreHandler();
        }

        /// <summary>
        /// Creates a new, unsaved project: its database lives in a session folder under the custom
        /// database root, or under the resolved default data directory when no custom root is set.
        /// The folder is added to the folder history and saved, so that record exists before
        /// anything else is done. OpenDatabase throws if that folder's database file is held open.
        /// </summary>
        public Project(Application application) : this()
        {
            Application = application;

            string customRootDir = application.SystemSettings.GetCustomDatabaseRootDir();
            // "~" followed by the MD5 hash string of the session id, so every session gets its own
            // folder for unsaved projects.
            string dataFolderName = GetDataFolderName(ApplicationLogic.Helper.StringHelper.GetMD5HashString(ApplicationLogic.Application.SessionID.ToString()));
            if (!string.IsNullOrWhiteSpace(customRootDir))
            {
                OpenDatabase(Path.Combine(customRootDir, dataFolderName));
                Application.CustDBFolderHistory.AddFolderPath(Path.Combine(customRootDir, dataFolderName));
            }
            else
            {
                OpenDatabase(Path.Combine(application.SystemSettings.ResolvedDefaultDataDir, dataFolderName));
                Application.CustDBFolderHistory.AddFolderPath(Path.Combine(application.SystemSettings.ResolvedDefaultDataDir, dataFolderName));
            }
            Application.SaveCustomDBFolderHistory();
        }



        /// <summary>
        /// Polls ResultRestore.IsBusy every 100 ms on a pool thread. Returns true once it is idle
        /// and false if maxWaitSec elapsed while it was still busy; for example with maxWaitSec 5
        /// and a handler that stays busy, the loop breaks after about 50 polls and false comes
        /// back. A call with only an int binds to this overload, since C# prefers the one without
        /// optional parameters.
        /// </summary>
        public async Task<bool> WaitForResultStoreIdle(int maxWaitSec)
        {
            if(maxWaitSec <= 0)
            {
                return true;
            }

            bool flagTimeOut = false;
            await Task.Run(() =>
            {
                long ticksThreadStarted = DateTime.Now.Ticks;
                // The first IsBusy check happens only after an initial 100 ms sleep, so even an
                // idle handler costs the caller about 100 ms.
                Thread.Sleep(100);

                while (ResultRestore.IsBusy)
                {
                    Thread.Sleep(100);
                    // Elapsed time is taken from local DateTime ticks, so a clock change while
                    // waiting shortens or stretches the timeout.
                    TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - ticksThreadStarted);
                    if (ts.TotalSeconds >= maxWaitSec)
                    {
                        flagTimeOut = true;
                        break;
                    }
                }

            });

            // False only when the timeout broke the loop; an idle handler gives true.
            return flagTimeOut ? false : true;
        }

        public async Task<bool> WaitForResultStoreIdle(int toDoCount, NonCancelableTask task = null)
        {
            if(toDoCount > 0)
            {
                task?.AddProgressSteps(toDoCount);
            }

            await Task.Run(() =>
            {
                // Starting at -1 makes the first computed value, even 0, count as progress and
                // raise an update.
                int lastDone = -1;
                while (ResultRestore.IsBusy)
                {
                    if(toDoCount > 0)
                    {
                        int done = toDoCount - ResultRestore.CurrentJobCount;
                        if(done > lastDone)
                        {
                            lastDone = done;
                            task?.RaiseUpdateEvent(
                                string.Format(Application.LanguageHandler.AllText.Labels.T2_WaitForResultStoreIdle, done, toDoCount),
                                true);
                        }
                    }
                    Thread.Sleep(200);
                }

                task?.RaiseUpdateEvent(string.Format(Application.LanguageHandler.AllText.Labels.T2_WaitForResultStoreIdle, toDoCount, toDoCount), true);
                Thread.Sleep(200);

            });

            return true;
        }


        /// <summary>
        /// Every lookup is logged at debug level. An empty id or an unknown one returns null.
        /// </summary>
        public AppNodeHandler GetAppNode(string nodeId)
        {
            _Logger.Debug("Getting AppNode with Local ID '" + nodeId + "'");

            if (string.IsNullOrEmpty(nodeId)) return null;

            if (AppNodes.ContainsKey(nodeId))
            {
                return AppNodes[nodeId];
            }

            return null;
        }

        /// <summary>
        /// Runs on every save. It walks backwards so RemoveAt does not shift the items still to be
        /// visited.
        /// </summary>
        public void CleanProjectParameters()
        {
            _Logger.Debug("Cleaning Project Parameters");

            for (int i = ProjectParameters.Count - 1; i >= 0; i--)
            {
                ParameterReference reference = ProjectParameters[i];
                // Only ReferenceInvalid removes a parameter; every other validation code, warnings
                // included, keeps it.
                if (reference.Validate(this).Code == ValidationStatus.ValidationCode.ReferenceInvalid)
                {
                    ProjectParameters.RemoveAt(i);
                    // The customization is keyed by reference.ToString(), the same key
                    // GetEffectiveProjectParameterCustomization reads, so removing the parameter
                    // also drops its customization.
                    ProjectParameterCustomizations.Remove(reference.ToString());
                }
            }
        }

        /// <summary>
        /// Adding a reference already in the list, by its equality, leaves the list unchanged.
        /// </summary>
        public void AddProjectParameter(ParameterReference reference)
        {
            _Logger.Debug($"Add Parameter '{reference.ItemID}' on Node '{reference.NodeID}' as Project Parameter");
            Logging.TraceEnterMethods();

            // Returns before TraceLeaveMethods for a duplicate, so the trace then shows an enter
            // without a leave.
            if (ProjectParameters.Contains(reference)) return;

            ProjectParameters.Add(reference);

            Logging.TraceLeaveMethods();
        }

        public void RemoveProjectParameter(ParameterReference reference)
        {
            _Logger.Debug($"Remove Parameter '{reference.ItemID}' on Node '{reference.NodeID}' as Project Parameter");
            Logging.TraceEnterMethods();

            ProjectParameters.Remove(reference);

            Logging.TraceLeaveMethods();
        }

        /// <summary>
        /// The indexer replaces an existing customization for refId instead of throwing on a
        /// duplicate key.
        /// </summary>
        public void AddProjectParameterCustomization(String refId, ParameterCustomization customization)
        {
            _Logger.Debug("Add Parameter Customization to " + refId);
            Logging.TraceEnterMethods();

            ProjectParameterCustomizations[refId] = customization;

            Logging.TraceLeaveMethods();
        }

        /// <summary>
        /// Removal goes by refId alone; a missing key is a no-op for Remove.
        /// </summary>
        public void RemoveProjectParameterCustomization(String refId, ParameterCustomization customization)
        {
            _Logger.Debug("Add Parameter Customization from " + refId);
            Logging.TraceEnterMethods();

            ProjectParameterCustomizations.Remove(refId);

            Logging.TraceLeaveMethods();
        }

        /// <summary>
        /// The project-level customization, or an empty one when none is stored, is passed with the
        /// signature's own customization to ParameterCustomization.Combine in that argument order.
        /// The signature is resolved again on each call.
        /// </summary>
        public ParameterCustomization GetEffectiveProjectParameterCustomization(ParameterReference reference)
        {
            String hash = reference.ToString();
            _Logger.Debug("Get Parameter Customization for " + hash);
            Logging.TraceEnterMethods();

            ParameterCustomization projCustomization;
            if (ProjectParameterCustomizations.ContainsKey(hash))
            {
                projCustomization = ProjectParameterCustomizations[hash];
            }
            else
            {
                // An empty customization stands in when the project has none, so the result then
                // comes from the signature's side of Combine.
                projCustomization = new ParameterCustomization(null, null);
            }
            BaseParameterSignature signature = reference.GetParameterSignature(this);
            // GetParameterSignature is resolved against this project, so a reference whose node is
            // gone gives whatever of() makes of that signature.
            return ParameterCustomization.Combine(projCustomization, ParameterCustomization.of(signature));
        }

        /// <summary>
        /// Kommt der Parameter mit Input-Signatur <paramref name="sigInput"/> in der Projekt-Parameter-List vor?
        /// Vergleich erfolgt per Referenz auf die Signatur.
        /// </summary>
        public bool Is_ProjectParameter(BaseParameterSignature sigInput)
        {
            // Compares by object identity: a signature equal in content but a different instance
            // does not count. Null entries and null references are skipped, and a null
            // ProjectParameters list gives false.
            if (ProjectParameters != null)
            {
                foreach (var projParam in ProjectParameters)
                {
                    if (projParam == null || projParam.IsNullReference) continue;
                    var candSig = projParam.GetParameterSignature(this);
                    // Both sides are cast to object so the comparison cannot pick up a
                    // user-defined == operator on the signature type.
                    if (candSig != null && (object)candSig == (object)sigInput) return true;
                }
            }
            return false;
        }



        public string ExportTableResult(ApplicationLogic.DataObjects.Results.TableReferenceResult tblRes)
        {
            throw new OAException("Project.ExportTableResult(): Not implemented, yet",100);
        }



        /// <summary>
        /// Runs on every save next to CleanProjectParameters. Layouts and export setups of removed
        /// results are not touched here.
        /// </summary>
        private void CleanProjectResults()
        {
            _Logger.Debug("Cleaning Project Results");

            for (int i = ProjectResults.Count - 1; i >= 0; i--)
            {
                PropertyReference reference = ProjectResults[i];
                if (reference.Validate(this).Code == ValidationStatus.ValidationCode.ReferenceInvalid)
                {
                    ProjectResults.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Null or null references, a null layout and blank reference strings are ignored. The
        /// dictionary is created on demand, and the stored entry is replaced for an existing key.
        /// </summary>
        public void AddOrReplaceResultLayout(PropertyReference propRef, ResultLayoutDataObject resLayout)
        {
            if (propRef == null || propRef.IsNullReference) { return; }
            if (resLayout == null) { return; }
            string refStr = propRef.ToString();
            if (string.IsNullOrWhiteSpace(refStr)) { return; }
            // Normalization gives the shared key form of all layout methods: " Node1;Sum " becomes
            // "node1;sum".
            refStr = refStr.Trim().ToLower();
            if (ProjectResultLayoutDict == null)
            {
                ProjectResultLayoutDict = new SerializableDictionary<String, ResultLayoutDataObject>();
            }
            if (ProjectResultLayoutDict.ContainsKey(refStr))
            {
                ProjectResultLayoutDict[refStr] = resLayout;
            }
            else
            {
                ProjectResultLayoutDict.TryAdd(refStr, resLayout);
            }
        }

        /// <summary>
        /// Returns the layout's display name when one is set, trimmed; otherwise the item id
        /// without semicolons, so "Sum;" gives "Sum", and an empty string when ItemID is null or
        /// the reference is empty.
        /// </summary>
        public string GetProjectResultDisplayName(PropertyReference propRef)
        {
            if (propRef == null || propRef.IsNullReference) { return string.Empty; }
            string refStr = propRef.ToString();
            if (!string.IsNullOrWhiteSpace(refStr))
            {
                refStr = refStr.Trim().ToLower();
                if (ProjectResultLayoutDict != null && ProjectResultLayoutDict.TryGetValue(refStr, out ResultLayoutDataObject resLayout)
                    && resLayout != null && !string.IsNullOrWhiteSpace(resLayout.DisplayName))
                { return resLayout.DisplayName.Trim(); }
            }
            // Replace removes every semicolon, not only a trailing one.
            return propRef.ItemID?.Replace(";", "") ?? string.Empty;
        }

        /// <summary>
        /// Membership uses List.Contains and therefore the reference's equality, the same test
        /// AddProjectResult uses against duplicates.
        /// </summary>
        public bool IsProjectResult(PropertyReference propRef)
        {
            if (propRef == null || propRef.IsNullReference) { return false; }
            if (ProjectResults == null || ProjectResults.Count == 0) { return false; }
            return ProjectResults.Contains(propRef);
        }

        /// <summary>
        /// Uses the raw ToString() key, as ToogleExportResult stores it.
        /// </summary>
        public bool IsExportResult(PropertyReference propRef)
        {
            if (propRef == null || propRef.IsNullReference) { return false; }
            if (ProjectResultExportDict == null || ProjectResultExportDict.Count == 0) { return false; }
            string refStr = propRef.ToString();
            if (string.IsNullOrWhiteSpace(refStr)) { return false; }
            // An empty dictionary or a blank reference string has already given false above.
            return ProjectResultExportDict.ContainsKey(refStr);
        }

        public ProjectResultExportSetupBase GetExportResultSetup(PropertyReference propRef)
        {
            if (propRef == null || propRef.IsNullReference) { return null; }
            if (ProjectResultExportDict == null || ProjectResultExportDict.Count == 0) { return null; }
            string refStr = propRef.ToString();
            if (string.IsNullOrWhiteSpace(refStr)) { return null; }
            if (!ProjectResultExportDict.ContainsKey(refStr)) { return null; }
            return ProjectResultExportDict[refStr];
        }

        public void RemoveExportResult(PropertyReference propRef)
        {
            if (propRef == null || propRef.IsNullReference) { return; }
            if (ProjectResultExportDict == null) { return; }
            string refStr = propRef.ToString();
            if (string.IsNullOrWhiteSpace(refStr)) { return; }
            if (ProjectResultExportDict.ContainsKey(refStr))
            {
                ProjectResultExportDict.Remove(refStr);
            }
        }

        /// <summary>
        /// Toggles the export of one result: an existing setup is removed; otherwise a setup is
        /// created that matches the runtime type of res and is stamped with the current time, the
        /// license user and the reference. The result object is only read on the adding path.
        /// </summary>
        public void ToogleExportResult(PropertyReference propRef, BaseResult res)
        {
            if (propRef == null || propRef.IsNullReference) { return; }
            string refStr = propRef.ToString();
            if (string.IsNullOrWhiteSpace(refStr)) { return; }
            if (ProjectResultExportDict == null)
            {
                ProjectResultExportDict = new SerializableDictionary<String, ProjectResultExportSetupBase>();
            }
            if (ProjectResultExportDict.ContainsKey(refStr))
            {
                ProjectResultExportDict.Remove(refStr);
            }
            else
            {
                // The switch uses the simple type name, so a subclass with a different name falls
                // to default and no setup is added.
                switch (res.GetType().Name)
                {
                    case "TableReferenceResult":
                        ProjectResultExportDict.TryAdd(refStr, new ProjectResultExportSetupTable {
                            LastModified_TimeStamp  = DateTime.Now,
                            LastModified_User       = Application.ApplicationLicense.GetCurrentUser(),
                            ResultReference         = propRef });
                        break;
                    case "TextResult":
                        ProjectResultExportDict.TryAdd(refStr, new ProjectResultExportSetupText { 
                            LastModified_TimeStamp  = DateTime.Now,
                            LastModified_User       = Application.ApplicationLicense.GetCurrentUser(),
                            ResultReference         = propRef });
                        break;
                    case "FileReferenceResult":
                        // The export target comes from the data object's string value; a missing,
                        // non-string or blank value gives a setup with a null FilePath.
                        string toFile = null;
                        FileReferenceDataObject fileDobj = res.DataObject as FileReferenceDataObject;
                        if (fileDobj != null && fileDobj.Value is string fileStr && !string.IsNullOrWhiteSpace(fileStr))
                        {
                            toFile = fileStr;
                        }
                        if (string.IsNullOrWhiteSpace(toFile)) { toFile = null; }
                        ProjectResultExportDict.TryAdd(refStr, new ProjectResultExportSetupFile { FilePath = toFile,
                            LastModified_TimeStamp  = DateTime.Now,
                            LastModified_User       = Application.ApplicationLicense.GetCurrentUser(),
                            ResultReference         = propRef });
                        break;
                    case "ChartResult":
                        ProjectResultExportDict.TryAdd(refStr, new ProjectResultExportSetupChart { 
                            LastModified_TimeStamp  = DateTime.Now,
                            LastModified_User       = Application.ApplicationLicense.GetCurrentUser(),
                            ResultReference         = propRef });
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The key is normalized like every layout key before removal; a missing key is a no-op.
        /// </summary>
        public void RemoveResultLayout(PropertyReference propRef)
        {
            if (propRef == null || propRef.IsNullReference) { return; }
            if (ProjectResultLayoutDict == null || ProjectResultLayoutDict.Count == 0) { return; }
            string refStr = propRef.ToString();
            if (string.IsNullOrWhiteSpace(refStr)) { return; }
            refStr = refStr.Trim().ToLower();
            ProjectResultLayoutDict.Remove(refStr);
        }

        public ResultLayoutDataObject GetResultLayout(PropertyReference propRef)
        {
            if (propRef == null || propRef.IsNullReference) { return null; }
            if (ProjectResultLayoutDict == null || ProjectResultLayoutDict.Count == 0) { return null; }
            string refStr = propRef.ToString();
            if (string.IsNullOrWhiteSpace(refStr)) { return null; }
            refStr = refStr.Trim().ToLower();
            if (ProjectResultLayoutDict.ContainsKey(refStr) && ProjectResultLayoutDict[refStr] != null)
            { return ProjectResultLayoutDict[refStr]; }
            else { return null; }
        }

        /// <summary>
        /// Returns null when no layout or no name exists, unlike GetProjectResultDisplayName, which
        /// falls back to the item id; the stored DisplayName is returned untrimmed.
        /// </summary>
        public string GetResultLayoutDisplayName(PropertyReference propRef)
        {
            if (propRef == null || propRef.IsNullReference) { return null; }
            if (ProjectResultLayoutDict == null || ProjectResultLayoutDict.Count == 0) { return null; }
            string refStr = propRef.ToString();
            if (string.IsNullOrWhiteSpace(refStr)) { return null; }
            refStr = refStr.Trim().ToLower();
            if (ProjectResultLayoutDict.ContainsKey(refStr) && ProjectResultLayoutDict[refStr] != null)
            { return ProjectResultLayoutDict[refStr].DisplayName; }
            else { return null; }
        }

        // Result
        public void AddProjectResult(PropertyReference reference)
        {
            _Logger.Debug($"Add Result '{reference.ItemID}' on Node '{reference.NodeID}' as Project Result");
            Logging.TraceEnterMethods();

            if (ProjectResults.Contains(reference)) return;

            ProjectResults.Add(reference);

            Logging.TraceLeaveMethods();
        }

        public void RemoveProjectResult(PropertyReference reference)
        {
            _Logger.Debug($"Remove Result '{reference.ItemID}' on Node '{reference.NodeID}' as Project Result");
            Logging.TraceEnterMethods();

            ProjectResults.Remove(reference);

            Logging.TraceLeaveMethods();
        }


        /// <summary>
        /// Not serialized; derived from the export dictionary each time it is read.
        /// </summary>
        [XmlIgnore]
        public bool HasProjectResultExportSetups { get => ProjectResultExportDict != null && ProjectResultExportDict.Count > 0; }

        /// <summary>
        /// Setups with a null or empty reference are always left out. Every remaining reference is
        /// validated; with onlyValidReferences false all of them are returned regardless of the
        /// code, with true only those validating as OK.
        /// </summary>
        public List<ProjectResultExportSetupBase> GetAvailableProjectExportResultSetups(bool onlyValidReferences = false)
        {
            List<ProjectResultExportSetupBase> projExportResSetups = new List<ProjectResultExportSetupBase>();

            if (ProjectResultExportDict != null && ProjectResultExportDict.Count > 0)
            {
                foreach (ProjectResultExportSetupBase setup in ProjectResultExportDict.Values)
                {
                    if (setup != null && setup.ResultReference != null && !setup.ResultReference.IsNullReference)
                    {
                        var valRes = setup.ResultReference.Validate(this);
                        // The validation runs even when its result is not needed, so each call
                        // resolves every reference.
                        if (!onlyValidReferences || valRes.Code == ValidationStatus.ValidationCode.OK)
                        {
                            projExportResSetups.Add(setup);
                        }
                    }
                }
            }
            return projExportResSetups;
        }

        /// <summary>
        /// Prüft alle konfigurierten Dateiexport-Ziele auf Pfadkonflikte — gleiches Ziel
        /// zweimal registriert, sei es von einem FileReferenceResult oder einem manuell
        /// hinzugefügten Export-Setup. Bedingung ist, dass mindestens ein Export-Setup vorliegt.
        /// </summary>
        public List<string> GetExportPathConflicts()
        {
            List<string> conflicts = new List<string>();

            var availableSetups = GetAvailableProjectExportResultSetups();
            // With no export setups the method returns an empty list at once, even if two results
            // point to the same file.
            if (availableSetups == null || availableSetups.Count == 0) { return conflicts; }

            Dictionary<string, (PropertyReference Source, bool IsFromResult)> registry =
                new Dictionary<string, (PropertyReference, bool)>(StringComparer.OrdinalIgnoreCase);

            // The first pass reads every entry of ProjectResults, whatever its validation status.
            foreach (var resRef in ProjectResults)
            {
                var res = resRef.GetCorrespondingResult(this);
                if (res?.DataObject is FileReferenceDataObject fileData
                    && fileData.Value is string fileStr && !string.IsNullOrWhiteSpace(fileStr))
                {
                    string key = fileStr.Trim();
                    // Example: "out\a.csv" with working directory "D:\work" resolves to
                    // "D:\work\out\a.csv"; when the working directory is blank or relative it
                    // resolves against the process's current directory instead.
                    string resolved = Path.IsPathFullyQualified(key) ? key
                        : (!string.IsNullOrWhiteSpace(ProjectWorkingDirectory) && Path.IsPathFullyQualified(ProjectWorkingDirectory.Trim())
                            ? Path.GetFullPath(key, ProjectWorkingDirectory.Trim())
                            : Path.GetFullPath(key));
                    if (registry.ContainsKey(resolved))
                    {
                        conflicts.Add(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ExportPathConflict_ProjectResults, resolved, resRef));
                    }
                    else
                    {
                        registry[resolved] = (resRef, true);
                    }
                }
            }

            // The default call of GetAvailableProjectExportResultSetups includes setups whose
            // references do not validate; a null result then skips them here.
            foreach (var setup in availableSetups)
            {
                if (setup?.ResultReference == null) { continue; }
                var res = setup.ResultReference.GetCorrespondingResult(this);
                if (res == null) { continue; }

                // The setup resolves its own target from the result; blank targets are not
                // checked.
                string key = setup.GetResolvedTargetFilePath(this, res);
                if (string.IsNullOrWhiteSpace(key)) { continue; }

                if (registry.TryGetValue(key, out var other))
                {
                    // Example: a file result "a.csv" registered in the first pass and its own
                    // export setup aiming at the same path match in reference and source, so no
                    // conflict is reported; a different result's setup with that path is one.
                    if (!string.Equals(setup.ResultReference.ToString(), other.Source?.ToString(), StringComparison.OrdinalIgnoreCase) || !other.IsFromResult)
                    {
                        conflicts.Add(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ExportPathConflict_Setup, key, setup.ResultReference));
                    }
                }
                else
                {
                    registry[key] = (setup.ResultReference, false);
                }
            }

            return conflicts;
        }

        /// <summary>
        /// Only references validating as OK, for uses that need the result to be there now.
        /// </summary>
        public List<PropertyReference> GetAvailableProjectResults()
        {
            List<PropertyReference> result = new();

            foreach (var res in ProjectResults)
            {
                var valRes = res.Validate(this);
                if (valRes.Code == ValidationStatus.ValidationCode.OK)
                {
                    result.Add(res);
                }
            }
            return result;
        }

        /// <summary>
        /// Excludes only ReferenceInvalid, so references with other non-OK codes are still listed
        /// as configured.
        /// </summary>
        public List<PropertyReference> GetConfiguredProjectResults()
        {
            List<PropertyReference> result = new();

            foreach (var res in ProjectResults)
            {
                var valRes = res.Validate(this);
                if (valRes.Code != ValidationStatus.ValidationCode.ReferenceInvalid)
                {
                    result.Add(res);
                }
            }
            return result;
        }

        /// <summary>
        /// A missing node or file name is a no-op. The node's set is left in place even when it
        /// becomes empty; RemoveEmptyProjectDataHashes drops it during the next CleanProjectData.
        /// </summary>
        public void DiscardProjectData(string NodeID, string fileNameInBackupDirectory)
        {
            if (ProjectData == null || ProjectData.Count == 0
                || !ProjectData.ContainsKey(NodeID) || ProjectData[NodeID] == null || ProjectData[NodeID].Count == 0)
            { return; }

            ProjectData[NodeID].Remove(fileNameInBackupDirectory);
        }

        /// <summary>
        /// Creates the node's set on demand; registering the same file twice keeps one entry, since
        /// it is a HashSet.
        /// </summary>
        public void RegisterProjectData(string NodeID, string fileNameInBackupDirectory)
        {
            if (!ProjectData.ContainsKey(NodeID))
            {
                ProjectData.Add(NodeID, new HashSet<String>());
            }
            ProjectData[NodeID].Add(fileNameInBackupDirectory);
        }

        /// <summary>
        /// Keys are collected first and removed afterwards, because removing from the dictionary
        /// while enumerating its Keys would throw.
        /// </summary>
        private void RemoveEmptyProjectDataHashes()
        {
            if (ProjectData == null || ProjectData.Count == 0) { return; }
            HashSet<String> emptyKeys = new HashSet<String>();
            foreach (var key in ProjectData.Keys)
            {
                if (ProjectData[key] == null || ProjectData[key].Count == 0)
                {
                    emptyKeys.Add(key);
                }
            }
            foreach (var item in emptyKeys)
            {
                ProjectData.Remove(item);
            }
        }

        /// <summary>
        /// Recreates the database's own directories right before a save, should one of them have
        /// vanished from disk. The save writes its zip from the database's backup directory, and
        /// <see cref="CleanProjectData"/> lists every file there. The backup and tmp directories
        /// are plain directories; the database location itself is hidden, as it was created.
        /// </summary>
        private void EnsureDatabaseDirectories()
        {
            // Without a database there is nothing to recreate, and if the locations cannot be
            // determined the method only logs and returns.
            if (Database == null) { return; }

            string[] dirs;
            try
            {
                dirs = new[]
                {
                    Database.GetDatabaseLocation(),
                    Database.GetBackupLocation(),
                    // The snapshot directory only exists while there is something to restore;
                    // recreating it here would keep a restore possible that is no longer offered.
                    Database.GetTmpLocation()
                };
            }
            catch (Exception ex)
            {
                _Logger.Warn(ex, "Could not determine the database directories");
                return;
            }

            // Index 0 is the database location and is created hidden through CreateDataDirectory,
            // as it was first made; the later entries are created as plain directories. Each
            // failure is logged and the loop goes on with the next directory.
            for (var i = 0; i < dirs.Length; i++)
            {
                string dir = dirs[i];
                try
                {
                    if (string.IsNullOrWhiteSpace(dir) || Directory.Exists(dir)) { continue; }

                    // Existing or blank entries were skipped above, so only missing directories
                    // reach this point and are logged as recreated.
                    if (i == 0) { CreateDataDirectory(dir); }
                    else { Directory.CreateDirectory(dir); }

                    _Logger.Warn("Recreated missing database directory '" + dir + "'");
                }
                catch (Exception ex)
                {
                    _Logger.Warn(ex, "Could not recreate missing database directory '{0}'", dir);
                }
            }
        }



        /// <summary>
        /// Builds a map from backup file path to a delete flag and then discards every flagged file
        /// through DiscardBackupFile, which parks files the snapshot still claims. A live node's
        /// registration marks a file as kept, overriding a delete mark from a removed node with the
        /// same file name in either order of visiting; registrations of removed nodes and of files
        /// missing on disk are dropped. ResultRestore files not yet in the map are marked as kept,
        /// and any other *.oabk file that no registration names is marked for deletion.
        /// </summary>
        public void CleanProjectData()
        {
            Dictionary<string, bool> obsoleteBackupFilePaths = new Dictionary<string, bool>();

            //clean ProjectData empty Hashsets
            RemoveEmptyProjectDataHashes();

            //clean NodeID entries in dict
            for (int i = ProjectData.Count - 1; i >= 0; i--)
            {
                // ProjectData gets no keys added or removed inside this loop, only its sets
                // change, so indexing by position stays valid.
                var item = ProjectData.ElementAt(i);
                string nodeID = item.Key;
                // Names to drop are collected and removed after the loop, because removing from
                // the set being enumerated would throw.
                var removeables = new HashSet<string>();

                foreach (var itemFile in ProjectData[nodeID])
                {
                    // Database must be open here; Path.Combine gives the same full path form that
                    // DirectoryInfo reports below, so the lookups match.
                    string filePath = Path.Combine(Database.GetBackupLocation(), itemFile);
                    if (!AppNodes.ContainsKey(nodeID))
                    {
                        if (!obsoleteBackupFilePaths.ContainsKey(filePath))
                        {
                            obsoleteBackupFilePaths[filePath] = true;
                        }
                        removeables.Add(itemFile);
                    }
                    else
                    {
                        // A file of a live node is marked as kept even if a removed node marked
                        // the same path for deletion earlier.
                        obsoleteBackupFilePaths[filePath] = false;
                    }

                    if (!File.Exists(filePath))
                    {
                        removeables.Add(itemFile);
                    }
                }

                foreach (var itemFile in removeables)
                {
                    ProjectData[nodeID].Remove(itemFile);
                }
            }

            //proof backup files
            var resultRestoreFiles = ResultRestore.GetRegisteredBackupFiles();
            // A file already marked for deletion by a removed node stays marked, since only paths
            // missing from the map are added here as kept.
            foreach (var file in resultRestoreFiles)
            {
                string fileFullPath = Path.Combine(Database.GetBackupLocation(), file);
                if (!obsoleteBackupFilePaths.ContainsKey(fileFullPath))
                {
                    obsoleteBackupFilePaths[fileFullPath] = false;
                }
            }

            DirectoryInfo dirInfo = new DirectoryInfo(Database.GetBackupLocation());
            // Only *.oabk files are considered; anything else in the backup directory is never
            // deleted here.
            var files = dirInfo.GetFiles("*.oabk");
            foreach (var file in files)
            {
                if (!obsoleteBackupFilePaths.ContainsKey(file.FullName) 
                    || !obsoleteBackupFilePaths[file.FullName])
                {
                    if (!resultRestoreFiles.Contains(file.Name))
                    {
                        bool flagRemoveFile = true;
                        // Linear search of every registration; a name used by any node keeps the
                        // file.
                        foreach (var key in ProjectData.Keys)
                        {
                            foreach (var fileRel in ProjectData[key])
                            {
                                if (file.Name.Equals(fileRel))
                                {
                                    flagRemoveFile = false;
                                    break;
                                }
                            }
                        }

                        if (flagRemoveFile)
                        {
                            if (!obsoleteBackupFilePaths.ContainsKey(file.FullName))
                            {
                                obsoleteBackupFilePaths.Add(file.FullName, true);
                            }
                            else
                            {
                                obsoleteBackupFilePaths[file.FullName] = true;
                            }
                        }
                    }
                }
            }

            // DiscardBackupFile receives the bare file name and recombines it with the backup
            // location itself.
            foreach (var fileDelPath in obsoleteBackupFilePaths)
            {
                if (fileDelPath.Value)
                {
                    DiscardBackupFile(Path.GetFileName(fileDelPath.Key));
                }
            }

            //clean ProjectData empty Hashsets (maybe new created ones)
            RemoveEmptyProjectDataHashes();
        }


        /// <summary>
        /// Removes the frozen state of every catalog that no longer owns its backup file.
        /// Such a catalog is listed as frozen, yet every attempt to thaw it would fail.
        /// Returns the names of the catalogs whose frozen state was taken back, so the caller
        /// can tell the affected user.
        /// </summary>
        public List<string> DiscardFrozenStateWithoutBackup()
        {
            // A frozen node is thawed only when it has registered backup files and none of them
            // exists in the backup directory. A frozen node without any registrations is left
            // frozen. Failures are logged per node and the loop continues; if the backup directory
            // cannot be determined, nothing changes and an empty list is returned.
            var restoredNames = new List<string>();

            string backupDir;
            try { backupDir = Database.GetBackupLocation(); }
            catch (Exception ex)
            {
                _Logger.Warn(ex, "Could not determine the backup directory - frozen states were left as they are");
                return restoredNames;
            }

            foreach (var nodePair in this.AppNodes)
            {
                try
                {
                    var nodeHandler = nodePair.Value;
                    if (nodeHandler?.App == null || !nodeHandler.App.IsFrozen) continue;

                    var backupFiles = ResultRestore.GetRegisteredBackupFiles(nodePair.Key);
                    // Nothing registered means nothing to test, so such a node keeps its frozen
                    // state.
                    if (backupFiles == null || backupFiles.Count == 0) continue;

                    bool backupExists = false;
                    foreach (var file in backupFiles)
                    {
                        if (File.Exists(Path.Combine(backupDir, file)))
                        {
                            backupExists = true;
                            break;
                        }
                    }
                    // One existing file is enough to keep the frozen state.
                    if (backupExists) continue;

                    nodeHandler.UnFreezeApp();
                    restoredNames.Add(nodeHandler.DisplayName);
                    _Logger.Warn("Frozen state of '" + nodeHandler.DisplayName + "' was taken back - its backup data is gone");
                }
                catch (Exception ex)
                {
                    _Logger.Warn(ex, "Could not check the frozen state of node '{0}'", nodePair.Key);
                }
            }

            return restoredNames;
        }

        /// <summary>
        /// Is this entry one of the database's own? A legacy data folder is only dismissed
        /// when every entry in it is — see <see cref="CleanupLegacyDataDirectory"/>.
        /// </summary>
        private static bool IsDatabaseOwnedEntry(string path, bool flagIsDirectory)
        {
            // A file counts as the database's own only when its name ends in ".database"; a
            // directory when it is named "tmp" or "backup", ignoring case, or when Guid.TryParse
            // accepts its name.
            string name = Path.GetFileName(path);

            if (!flagIsDirectory) { return name.EndsWith(".database", StringComparison.OrdinalIgnoreCase); }

            return string.Equals(name, "tmp", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "backup", StringComparison.OrdinalIgnoreCase)
                || Guid.TryParse(name, out _);
        }

        /// <summary>
        /// Removes the database leftovers of an earlier version from the data folder next to
        /// the project file that is named like the project itself. Files and folders that are
        /// not the database's own are kept.
        /// </summary>
        private static void CleanupLegacyDataDirectory(string projectSaveFilePath)
        {
            // Targets the folder named exactly like the project without the "~" prefix, e.g.
            // "C:\p\Demo" for "C:\p\Demo.oax". The folder is only touched when it holds exactly
            // one *.database file and that file can be deleted. If every entry then belongs to the
            // database, the whole folder goes; otherwise only the database's own subdirectories
            // are deleted. Any failure is logged and ignored.
            try
            {
                string dir = Path.Combine(Path.GetDirectoryName(projectSaveFilePath), Path.GetFileNameWithoutExtension(projectSaveFilePath));
                if (!Directory.Exists(dir)) { return; }

                // Only ever touch directories that are unmistakably OpenAnalyzerX databases.
                var dbFiles = Directory.GetFiles(dir, "*.database");
                // No database file, or more than one, leaves the folder untouched.
                if (dbFiles.Length != 1) { return; }

                // A database file that refuses deletion means somebody is still using it.
                try { File.Delete(dbFiles[0]); }
                catch (Exception ex)
                {
                    _Logger.Warn(ex, "Leftover data directory '{0}' is still in use - left untouched", dir);
                    return;
                }

                // Files that are not the database's own are the user's — they must never be deleted.
                List<string> strangers = new();
                // Checked after the database file is gone, so only the remaining entries decide
                // whether the folder is kept.
                foreach (var f in Directory.GetFiles(dir)) { if (!IsDatabaseOwnedEntry(f, false)) strangers.Add(Path.GetFileName(f)); }
                foreach (var d in Directory.GetDirectories(dir)) { if (!IsDatabaseOwnedEntry(d, true)) strangers.Add(Path.GetFileName(d)); }

                if (strangers.Count == 0)
                {
                    Directory.Delete(dir, true);
                    _Logger.Info($"Removed leftover data directory of an earlier version: '{dir}' (held no files of its own)");
                    return;
                }

                // Only the database's part is taken away; the remaining folder is kept.
                foreach (var d in Directory.GetDirectories(dir))
                {
                    if (IsDatabaseOwnedEntry(d, true)) { Directory.Delete(d, true); }
                }
                // The log lists at most the first ten foreign names to keep the line bounded.
                _Logger.Info($"Removed the database leftovers of an earlier version from '{dir}', directory kept - it holds {strangers.Count} file(s)/folder(s) that are not ours: {string.Join(", ", strangers.GetRange(0, Math.Min(10, strangers.Count)))}");
            }
            catch (Exception ex)
            {
                _Logger.Warn(ex, "Could not clean up the leftover data directory next to '{0}'", projectSaveFilePath);
            }
        }

        /// <summary>
        /// Each call creates a new wrapper. If rootDir holds exactly one *.database file, it is
        /// opened with FileShare.None: an IOException means another session still has it open and
        /// becomes an OAException, otherwise the whole directory is deleted. With zero or several
        /// database files the directory is kept. Afterwards the hidden directory is created, a
        /// database is made in it, the sort options are applied and an initial save follows.
        /// </summary>
        public void OpenDatabase(string rootDir)
        {
            _Logger.Debug("Open Database at '" + rootDir + "'");

            Database = new DatabaseWrapper.DatabaseWrapper();

            // A database that can be opened exclusively was left behind by a session that is no longer running.
            string[] dbFiles = Directory.Exists(rootDir) ? Directory.GetFiles(rootDir, "*.database") : Array.Empty<string>();
            // Exactly one database file is the condition; a directory with none or several is
            // reused as it is.
            if (dbFiles.Length == 1)
            {
                // FileShare.None fails while any other handle to the file is open, which makes
                // this open-and-close a test for use.
                try { File.Open(dbFiles[0], FileMode.Open, FileAccess.Read, FileShare.None).Dispose(); }
                catch (IOException inUse)
                {
                    _Logger.Debug("Database at '" + rootDir + "' is locked");
                    throw new OAException(string.Format(
                        ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T1_ProjectAlreadyOpen,
                        rootDir), 100, inUse);
                }

                // Everything in the directory is deleted, including backup files of the earlier
                // session.
                _Logger.Info("Discarding the working directory '{0}' left behind by a session that is no longer running", rootDir);
                Directory.Delete(rootDir, true);
            }

            // Recreates the directory hidden, whether it was just deleted or never existed.
            CreateDataDirectory(rootDir);

            Database.CreateDatabase("openAnalyzerX", rootDir);
            // Sort and compare options come from the current user settings on every open, so a
            // reopened project uses the settings of this run.
            SetDatabaseSortOptions();
            Database.Save(true);
        }

        private void SetDatabaseSortOptions()
        {
            Database.SetStringSortSliceLength(Application.UserSettings.StringSortDefaultSliceLength);
            Database.SetMergeSortMaxMemoryInGB(Application.UserSettings.MergeSortMaxMemoryInGB);
            Database.SetStringCompareCultureName(Application.UserSettings.StringCompareCultureName);
            Database.SetStringCompareOptionIgnoreCase(Application.UserSettings.StringCompareOptionIgnoreCase);
            Database.SetStringCompareOptionIgnoreSymbols(Application.UserSettings.StringCompareOptionIgnoreSymbols);
            Database.SetStringCompareOptionIgnoreNonSpace(Application.UserSettings.StringCompareOptionIgnoreNonSpace);
            Database.SetStringCompareOptionStringSort(Application.UserSettings.StringCompareOptionStringSort);
        }


        /// <summary>
        /// Paths are compared with ordinal string equality, so a differently cased or relative
        /// spelling of the same place still triggers a copy. The database is closed, saved and
        /// unlocked, copied and loaded from the new path, and app sizes are measured again. Copy or
        /// load failures become an OAException.
        /// </summary>
        public void MoveDatabase(string newPath)
        {
            _Logger.Debug("Move current Database to '" + newPath + "'");

            string currentPath = this.Database.GetDatabaseLocation();
            // The same spelling of the path means there is nothing to move.
            if (!newPath.Equals(currentPath))
            {
                Database.Close();
                Database.Save(false);

                // Release the exclusive file lock before copying
                Database.UnlockDatabaseFile();

                try
                {
                    OAAppFrame.Common.IOHelper.CopyDirectory(currentPath, newPath, true);
                    Database.Load(newPath);

                    // A copy of the values is iterated, so changes to AppNodes during
                    // MeasureSizeOnDisk cannot break the enumeration.
                    foreach (var appHandler in new List<AppNodeHandler>(AppNodes.Values))
                    {
                        appHandler.App?.MeasureSizeOnDisk();
                    }
                }
                catch (Exception ex)
                {
                    throw new OAException(Application.LanguageHandler.AllText.Messages.Errors.T_DatabaseMoveError, 100, ex);
                }

                try
                {
                    // Removal of the old copy runs only after the database has been loaded from
                    // newPath.
                    Directory.Delete(currentPath, true);
                }
                catch (Exception ex)
                {
                    // The database lives at newPath by now — a leftover directory at the
                    // previous location is no reason to discard the move.
                    bool movedAlready = false;
                    // Exactly one database file at newPath counts as a completed move; checking
                    // errors leave it false, so the failure is then raised.
                    try { movedAlready = Directory.Exists(newPath) && Directory.GetFiles(newPath, "*.database").Length == 1; }
                    catch (Exception) { }
                    if (!movedAlready)
                    {
                        throw new OAException(Application.LanguageHandler.AllText.Messages.Errors.T_DatabaseMoveError, 100, ex);
                    }
                    _Logger.Warn(ex, "Database was moved to '{0}', but the previous location '{1}' could not be removed", newPath, currentPath);
                }
            }
        }


        /// <summary>
        /// Exports project with a target program version written into its metadata.
        /// </summary>
        /// <param name="targetVersion"></param>
        /// <param name="path"></param>
        public void ExportProjectForVersion(Version targetVersion, string path)
        {
            // Saves a copy under another path with a chosen program version in the metadata, then
            // restores the original path. A fresh observer is swapped in for the save, so
            // SaveProject's tracking and its reset and re-import after the write act on that
            // throw-away observer; the original is put back in finally, success or failure.
            _Logger.Debug($"Export Project as '{path}' for target version '{targetVersion.ToString(3)}'");

            string oldProjectPath = ProjectSaveFilePath;
            ProjectDataObserver oldDataObserver = DataObserver;
            ProjectSaveFilePath = path;
            // The empty observer has no record of entries in the target file.
            DataObserver = new ProjectDataObserver();

            try
            {
                SaveProject(targetVersion);
            }
            catch (Exception)
            {
                ProjectSaveFilePath = oldProjectPath;
                throw;
            }
            finally
            {
                // The path is restored in the catch only on failure; on success it is reset after
                // the cleanup below.
                DataObserver = oldDataObserver;
            }

            string dataFolder = GetProjectDataDirectory(ProjectSaveFilePath);
            // cleanup is best-effort and must never undo the export itself
            try
            {
                // A "~name" folder next to the export is deleted only when it holds exactly one
                // database file.
                if (Directory.Exists(dataFolder) && Directory.GetFiles(dataFolder, "*.database").Length == 1)
                {
                    Directory.Delete(dataFolder, true);
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn(ex, "Could not remove the export data directory '{0}'", dataFolder);
            }

            // after our little export shuffle we need to go back (otherwise it would immediately be saved to the old file and over write that)
            ProjectSaveFilePath = oldProjectPath;
        }

        /// <summary>
        /// Windows API that maps a local drive name such as "Z:" to the remote name of the network
        /// share connected to it.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int remoteNameLength);
        /// <summary>
        /// Success code of WNetGetConnection.
        /// </summary>
        private const int WN_SUCCESS = 0;
        /// <summary>
        /// Returned for a remembered connection that is not currently connected; the remote name is
        /// still filled in, so it is used as well.
        /// </summary>
        private const int WN_CONNECTION_UNAVAIL = 9034;

        /// <summary>
        /// Turns a path on a mapped network drive into its UNC form so two spellings of one
        /// location compare equal: with Z: mapped to \\server\share, "Z:\p\a.oax" becomes
        /// "\\server\share\p\a.oax". Non-Windows systems, UNC paths and non-network drives come
        /// back unchanged, as does any path whose resolution throws.
        /// </summary>
        private static string ResolveToUncPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !OperatingSystem.IsWindows()) { return path; }
            try
            {
                // For a network drive, GetPathRoot is "X:\" — WNetGetConnection wants it without
                // the trailing separator
                string root = Path.GetPathRoot(path);
                // UNC roots and anything that does not start with a drive letter and colon need no
                // translation.
                if (string.IsNullOrEmpty(root) || root.StartsWith("\\\\") || root.Length < 2 || root[1] != ':') { return path; }

                string drive = path.Substring(0, 2);
                if (new DriveInfo(drive).DriveType != DriveType.Network) { return path; }

                // Capacity in characters; the API reads and may update the size through the ref
                // argument.
                int bufSize = 512;
                var sb = new StringBuilder(bufSize);
                int res = WNetGetConnection(drive, sb, ref bufSize);
                // Any other result code, or an empty name, leaves the original path in place.
                if (res == WN_SUCCESS || res == WN_CONNECTION_UNAVAIL)
                {
                    if (sb.Length > 0)
                    {
                        return sb.ToString().TrimEnd(Path.DirectorySeparatorChar) + path.Substring(2);
                    }
                }
            }
            catch (Exception) { }
            return path;
        }

        /// <summary>
        /// True when both paths resolve to the same full path after UNC translation, ignoring case.
        /// Blank input or any exception gives false, which SaveProjectAs then treats as different
        /// paths.
        /// </summary>
        private static bool IsSamePath(string pathA, string pathB)
        {
            if (string.IsNullOrWhiteSpace(pathA) || string.IsNullOrWhiteSpace(pathB)) { return false; }
            try
            {
                return string.Equals(ResolveToUncPath(Path.GetFullPath(pathA.Trim())), ResolveToUncPath(Path.GetFullPath(pathB.Trim())), StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Two directories overlap when one contains the other or both are the same. A separator is
        /// appended after trimming so "C:\p\~Demo" does not match "C:\p\~Demo2";
        /// "C:\p\~Demo\~Copy\" starts with "C:\p\~Demo\" and overlaps.
        /// </summary>
        private static bool DirectoriesOverlap(string directoryA, string directoryB)
        {
            if (string.IsNullOrWhiteSpace(directoryA) || string.IsNullOrWhiteSpace(directoryB)) { return false; }
            string normA, normB;
            try
            {
                normA = ResolveToUncPath(Path.GetFullPath(directoryA.Trim())).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                normB = ResolveToUncPath(Path.GetFullPath(directoryB.Trim())).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            }
            catch (Exception) { return false; }
            // Case-insensitive prefix test in both directions.
            return normA.StartsWith(normB, StringComparison.OrdinalIgnoreCase) || normB.StartsWith(normA, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Puts a moved-aside file back after a failed save-as: a partly written file at the target
        /// is deleted and the displaced file moved back. Without a displaced file it does nothing;
        /// if the move fails, the log names where the old file still is.
        /// </summary>
        private static void RestoreDisplacedTarget(string path, string displacedTarget)
        {
            if (displacedTarget == null) { return; }
            try
            {
                // File.Move does not overwrite by default, so a partial file written by the failed
                // save must go first.
                if (File.Exists(path)) { File.Delete(path); }
                File.Move(displacedTarget, path);
                _Logger.Warn("Save as '" + path + "' failed - the previous file was restored");
            }
            catch (Exception rex)
            {
                _Logger.Error(rex, "Save as '{0}' failed and the previous file could not be restored - it is still at '{1}'", path, displacedTarget);
            }
        }

        // Suffix of an existing target file that is moved aside while a save-as overwrites it
        private const string DISPLACED_TARGET_SUFFIX = ".saving";

        /// <summary>
        /// The same path, by IsSamePath, becomes an ordinary save. Otherwise a locked target or a
        /// target data directory that overlaps the live database is rejected before anything is
        /// written. The path is then switched, an existing target moved aside, the project saved,
        /// and on failure the target restored and the old path put back. After success the lock
        /// moves from the old path to the new one and, without a custom database root, the database
        /// moves into the new data directory.
        /// </summary>
        public void SaveProjectAs(string path)
        {
            _Logger.Debug("Save Project as '" + path + "'");

            // A mapped-drive and a UNC spelling of the same file also count as the same path here.
            if (IsSamePath(path, this.ProjectSaveFilePath))
            {
                this.SaveProject();
                return;
            }

            // ProjectIsLocked deletes a lock file nobody holds open, so a leftover lock next to
            // the target is cleared here as a side effect.
            if (ProjectIsLocked(path, this.Application))
            {
                throw new Exceptions.OAException("Projekt " + path + " ist aktuell gesperrt:\r\n\r\n"+GetProjectLockInfo(path, false), 100);
            }

            // The project's live database must not end up inside the directory it is being saved to.
            // Rejected before a single byte is written.
            var targetDataDir = string.IsNullOrWhiteSpace(Path.GetDirectoryName(path)) ? null : GetProjectDataDirectory(path);
            // Null when there is no database, and DirectoriesOverlap then reports no overlap.
            string liveDataDir = Database?.GetDatabaseLocation();
            // Example: live database at "C:\p\~Demo" and saving as "C:\p\~Demo\Copy.oax" gives
            // target data directory "C:\p\~Demo\~Copy", inside the live one; the move below
            // deletes and recreates the target data directory, which would take the live database
            // with it. A path without a directory gives null here and no check.
            if (DirectoriesOverlap(targetDataDir, liveDataDir))
            {
                _Logger.Warn("Save as '{0}' rejected: target data directory '{1}' overlaps the live database directory '{2}'", path, targetDataDir, liveDataDir);
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_SaveTargetOverlapsProjectData, liveDataDir), 100);
            }

            // SaveProject() writes into the file currently named ProjectSaveFilePath, so:
            // switch path first, then move an existing target aside; only after a successful
            // save the moved-aside file is removed, otherwise it is put back.
            string oldProjectPath = ProjectSaveFilePath;
            ProjectSaveFilePath = path;

            // Null means no earlier file exists to give back on failure.
            string displacedTarget = null;
            try
            {
                if (File.Exists(path))
                {
                    // "a.oax" is moved to "a.oax.saving"; an older file with that name is deleted
                    // first, because File.Move does not overwrite.
                    displacedTarget = path + DISPLACED_TARGET_SUFFIX;
                    if (File.Exists(displacedTarget)) { File.Delete(displacedTarget); }
                    File.Move(path, displacedTarget);
                }
            }
            catch (Exception ex)
            {
                // SaveProject updates an existing zip in place, so a target that could not be
                // moved aside is deleted instead; otherwise the old file's entries would be mixed
                // into the new save.
                displacedTarget = null;
                _Logger.Warn(ex, "Could not move the existing target file '{0}' aside", path);
                // Was still on disk — the save below then had to overwrite it after all
                try { if (File.Exists(path)) { File.Delete(path); } } catch (Exception) { }
            }

            try
            {
                // SaveProject now writes to the new path, since ProjectSaveFilePath was switched
                // above.
                this.SaveProject();
            }
            catch (Exception)
            {
                // Restore first, then the path, so the project again points at its old file before
                // the exception continues.
                RestoreDisplacedTarget(path, displacedTarget);
                ProjectSaveFilePath = oldProjectPath;
                throw;
            }

            // The displaced file is only deleted after the new file was written completely.
            if (displacedTarget != null)
            {
                try { File.Delete(displacedTarget); }
                catch (Exception rex) { _Logger.Warn(rex, "Could not remove the displaced previous file '{0}'", displacedTarget); }
            }

            // Name of the database directory, recorded in the new lock file.
            string fileName = Path.GetFileName(Database.GetDatabaseLocation());

            // When the old path held a lock file, it is released before the new path is locked. In
            // both branches the cache string ends up as the database directory's name, since any
            // value that differs from fileName is replaced by it.
            if (!string.IsNullOrEmpty(oldProjectPath) && File.Exists(GetLockFilePath(oldProjectPath)))
            {
                UnlockProject(oldProjectPath, this.Application);
                string cacheString = DATA_FOLDER_PREFIX + ApplicationLogic.Helper.StringHelper.GetMD5HashString(ApplicationLogic.Application.SessionID.ToString() + "|" + System.IO.Path.GetFileNameWithoutExtension(ProjectSaveFilePath));
                if (!string.Equals(fileName, cacheString))
                {
                    cacheString = fileName;
                }
                LockProject(ProjectSaveFilePath, this.Application, cacheString);
            }
            else
            {
                // Same computation as above, built from the new path; only reached when the old
                // path had no lock file.
                string cacheString = DATA_FOLDER_PREFIX + ApplicationLogic.Helper.StringHelper.GetMD5HashString(ApplicationLogic.Application.SessionID.ToString() + "|" + System.IO.Path.GetFileNameWithoutExtension(path));
                if (!string.Equals(fileName, cacheString))
                {
                    cacheString = fileName;
                }
                LockProject(path, this.Application, cacheString);
            }

            // Bei Custom-DB-Root braucht es keine Database-Verschiebung.
            if (!string.IsNullOrWhiteSpace(Application.SystemSettings.GetCustomDatabaseRootDir())) { return; }

            // The new data directory is emptied by deleting and recreating it hidden before the
            // copy; the overlap check above keeps the live database out of it.
            string dataDir = GetProjectDataDirectory(ProjectSaveFilePath);
            if (Directory.Exists(dataDir) == true)
            {
                Directory.Delete(dataDir, true);
                CreateDataDirectory(dataDir);
            }
            MoveDatabase(dataDir);
        }


        /// <summary>
        /// An empty tree has nothing to capture, and CaptureSnapshot throws in that case.
        /// </summary>
        [XmlIgnore]
        public bool CanCaptureSnapshot { get => RootNode != null && RootNode.HasChildren; }

        /// <summary>
        /// Serializes the current object exactly as a save would, and records the backup files
        /// ResultRestore has registered, the time, the password hash and the in-memory undos.
        /// Returns false without capturing while ResultRestore is busy. Afterwards the snapshot
        /// directory is trimmed to what the new snapshot still needs.
        /// </summary>
        public bool CaptureSnapshot()
        {
            if (!CanCaptureSnapshot)
            {
                throw new InvalidOperationException("An empty project has no state to capture.");
            }
            // A busy handler makes the call a no-op that returns false; only an empty tree throws.
            if (ResultRestore != null && ResultRestore.IsBusy) { return false; }

            string serializedProject = OAAppFrame.Common.XMLFunctions.ObjectToString(this, Application.EXTRA_TYPES);
            // These names are the files the snapshot claims; DiscardBackupFile parks claimed files
            // instead of deleting them.
            HashSet<string> claimedBackupFiles = ResultRestore?.GetRegisteredBackupFiles() ?? new HashSet<string>();
            Snapshot = new ProjectSnapshot(serializedProject, claimedBackupFiles, DateTime.Now, Password, _AppTakeOverUndos);
            _Logger.Info("Project snapshot captured ({0} characters, {1} claimed backup file(s)).", serializedProject.Length, claimedBackupFiles.Count);
            // Parked files left from an earlier snapshot that the new one does not claim, or that
            // exist again in the backup directory, are deleted here.
            ReconcileSnapshotDirectory();
            return true;
        }

        /// <summary>
        /// Deletes a backup file — unless the snapshot still relies on it, then it is moved to
        /// the snapshot directory instead.
        /// </summary>
        internal void DiscardBackupFile(string fileName)
        {
            // Blank names, a missing database or a file that does not exist do nothing. A file the
            // snapshot does not claim is deleted; a claimed one is moved to the snapshot
            // directory, unless a copy with that name is already parked, in which case the current
            // backup file is deleted and the parked one kept. Errors are logged, never thrown.
            if (string.IsNullOrWhiteSpace(fileName) || Database == null) { return; }
            fileName = fileName.Trim();
            try
            {
                string backupFilePath = Path.Combine(Database.GetBackupLocation(), fileName);
                if (!File.Exists(backupFilePath)) { return; }

                ProjectSnapshot snapshot = Snapshot;
                // Without a snapshot every file is simply deleted.
                if (snapshot == null || !snapshot.ClaimsBackupFile(fileName))
                {
                    File.Delete(backupFilePath);
                    return;
                }

                // The snapshot directory is created on first use, so it exists only while
                // something is parked.
                string snapshotDir = Database.GetSnapshotLocation();
                Directory.CreateDirectory(snapshotDir);
                string snapshotFilePath = Path.Combine(snapshotDir, Path.GetFileName(fileName));
                // The parked copy dates from the snapshot and is the one a restore needs, so the
                // newer backup file is the one deleted.
                if (File.Exists(snapshotFilePath))
                {
                    File.Delete(backupFilePath);
                    _Logger.Info("Backup file '{0}' deleted; the snapshot directory already holds the one from the time of the snapshot.", fileName);
                }
                else
                {
                    File.Move(backupFilePath, snapshotFilePath);
                    _Logger.Info("Backup file '{0}' moved to the snapshot directory instead of being deleted - the snapshot still relies on it.", fileName);
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn(ex, "Could not discard backup file '{0}'", fileName);
            }
        }

        /// <summary>
        /// Before a backup file is overwritten, a file the snapshot claims is moved to the snapshot
        /// directory through DiscardBackupFile, so the snapshot keeps its version; unclaimed files
        /// are left where they are.
        /// </summary>
        internal void SecureClaimedBackupFileBeforeWrite(string fileName)
        {
            ProjectSnapshot snapshot = Snapshot;
            if (snapshot == null || !snapshot.ClaimsBackupFile(fileName)) { return; }
            DiscardBackupFile(fileName);
        }

        /// <summary>
        /// Keeps only those files in the snapshot directory that the snapshot claims and that
        /// are no longer present in the backup directory.
        /// </summary>
        private void ReconcileSnapshotDirectory()
        {
            // Errors are logged per file and for the whole pass, never thrown; a missing snapshot
            // directory means nothing to do.
            if (Database == null) { return; }
            try
            {
                string snapshotDir = Database.GetSnapshotLocation();
                if (!Directory.Exists(snapshotDir)) { return; }

                string backupDir = Database.GetBackupLocation();
                ProjectSnapshot snapshot = Snapshot;
                foreach (string file in Directory.GetFiles(snapshotDir))
                {
                    string name = Path.GetFileName(file);
                    // Example: a parked "a.oabk" that the snapshot claims is kept only while no
                    // "a.oabk" exists in the backup directory; without a snapshot every parked
                    // file goes.
                    bool stillNeeded = snapshot != null && snapshot.ClaimsBackupFile(name) && !File.Exists(Path.Combine(backupDir, name));
                    if (stillNeeded) { continue; }

                    try { File.Delete(file); }
                    catch (Exception ex) { _Logger.Warn(ex, "Could not delete '{0}' from the snapshot directory", file); }
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn(ex, "Could not reconcile the snapshot directory");
            }
        }

        /// <summary>
        /// Deletes the whole snapshot directory; LoadProject calls it so a directory left by an
        /// earlier run cannot feed a restore of this project.
        /// </summary>
        private void ClearSnapshotDirectory()
        {
            if (Database == null) { return; }
            try
            {
                string snapshotDir = Database.GetSnapshotLocation();
                if (Directory.Exists(snapshotDir))
                {
                    Directory.Delete(snapshotDir, true);
                    _Logger.Info("Removed a leftover snapshot directory '{0}'", snapshotDir);
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn(ex, "Could not remove the leftover snapshot directory");
            }
        }

        /// <summary>
        /// Stamps this run's environment on a deserialized project; the save path and versions do
        /// not come from the project XML.
        /// </summary>
        private void ApplyStateAfterDeserialize(Application application, string saveFilePath, string createdUnderProgramVersion, string minimalProgramVersionRequired)
        {
            Application = application;
            // Application must be set first, because SetCultureInfo falls back to
            // Application.CultureInfoStartup when no culture name is stored.
            SetCultureInfo(ProjectCultureInfoName);
            ProjectSaveFilePath = saveFilePath;
            CreatedUnderProgramVersion = createdUnderProgramVersion;
            MinimalProgramVersionRequired = minimalProgramVersionRequired;
        }

        /// <summary>
        /// An empty current password is treated as null before the ordinal comparison with the
        /// snapshot's hash; without a snapshot the answer is false.
        /// </summary>
        [XmlIgnore]
        public bool SnapshotPasswordDiffers
        {
            get
            {
                ProjectSnapshot snapshot = Snapshot;
                string currentPassword = string.IsNullOrEmpty(Password) ? null : Password;
                return snapshot != null && !string.Equals(currentPassword, snapshot.ProjectPassword, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Deserializes the snapshot XML into a new Project, gives it this project's application,
        /// save path and versions, and optionally keeps the current password hash instead of the
        /// snapshot's. It shares this project's Database and DataObserver and keeps the snapshot,
        /// so ClearForSnapshotRestore and CompleteSnapshotRestore accept it. No files or tables are
        /// touched here.
        /// </summary>
        public Project BuildFromSnapshot(bool keepCurrentPassword)
        {
            ProjectSnapshot snapshot = Snapshot ?? throw new InvalidOperationException("There is no snapshot to build a project from.");
            Project restored = XMLFunctions.StringToObject(snapshot.SerializedProject, typeof(Project), Application.EXTRA_TYPES) as Project;
            if (restored == null)
            {
                throw new InvalidOperationException("The snapshot could not be turned back into a project.");
            }

            // Same stamping as in LoadProject, so culture and paths are set before the node tree
            // is rebuilt.
            restored.ApplyStateAfterDeserialize(Application, ProjectSaveFilePath, CreatedUnderProgramVersion, MinimalProgramVersionRequired);
            if (keepCurrentPassword)
            {
                restored.Password = Password;
            }
            // Shared by reference; ClearForSnapshotRestore uses exactly this identity to check
            // that the restored project came from this one.
            restored.Database = Database;
            restored.DataObserver = DataObserver;
            restored.Snapshot = snapshot;
            // Undo entries are not part of the XML, so they are registered again from the
            // snapshot.
            foreach (var undoPair in snapshot.AppTakeOverUndos)
            {
                restored.SetAppTakeOverUndo(undoPair.Key, undoPair.Value);
            }
            // Rebuilt with the same arguments LoadProject uses.
            restored.RootNode.RebuildNodesAfterLoad(restored, true, false);
            return restored;
        }

        /// <summary>
        /// Run on the current project with the rebuilt one before switching to it. Nodes frozen now
        /// but not in the restored state are thawed; still-frozen nodes lose the tables the
        /// restored state will not restore; every node that is not frozen, newly thawed ones
        /// included, has its results cleared and tables dropped. The call blocks until all drops
        /// finish and returns what was thawed, not thawed, cleared and not dropped.
        /// </summary>
        public SnapshotClearResult ClearForSnapshotRestore(Project restored)
        {
            ArgumentNullException.ThrowIfNull(restored);
            if (!ReferenceEquals(restored.Database, Database))
            {
                throw new InvalidOperationException("The project to restore was not rebuilt from this one - it does not share its database.");
            }
            if (ResultRestore != null && ResultRestore.IsBusy)
            {
                throw new InvalidOperationException("Results cannot be cleared while the restore handler is busy.");
            }

            // Keys of nodes frozen in the restored state; those keep their frozen state now.
            var frozenInRestored = new HashSet<string>();
            foreach (var nodePair in restored.AppNodes)
            {
                if (nodePair.Value?.App != null && nodePair.Value.App.IsFrozen)
                {
                    frozenInRestored.Add(nodePair.Key);
                }
            }

            // Thaw every node that is frozen now but not in the restored state
            var thawed = new List<string>();
            var notThawed = new List<string>();
            // A list copy of the entries is iterated, so changes to AppNodes during UnFreezeApp
            // cannot invalidate the enumeration. A node that fails to thaw stays frozen and is
            // handled by the next loop.
            foreach (var nodePair in new List<KeyValuePair<string, AppNodeHandler>>(AppNodes))
            {
                AppNodeHandler nodeHandler = nodePair.Value;
                if (nodeHandler?.App == null || !nodeHandler.App.IsFrozen || frozenInRestored.Contains(nodePair.Key)) continue;
                try
                {
                    nodeHandler.UnFreezeApp();
                    thawed.Add(nodeHandler.DisplayName);
                }
                catch (Exception ex)
                {
                    _Logger.Warn(ex, "Could not thaw node '{0}' ahead of a snapshot restore", nodePair.Key);
                    notThawed.Add(nodeHandler.DisplayName);
                }
            }

            // Frozen table results the restored state does not restore are superseded
            var dropTasks = new List<Task<List<string>>>();
            int clearedCount = 0;
            var supersededTables = new List<string>();
            // Only nodes still frozen reach this step: those frozen in both states and those that
            // could not be thawed.
            foreach (var nodePair in AppNodes)
            {
                AppNodeHandler nodeHandler = nodePair.Value;
                if (nodeHandler?.App == null || !nodeHandler.App.IsFrozen || nodeHandler.App.Results == null) continue;

                HashSet<BaseResultRestoreInfo> restoreInfos = restored.ResultRestore?.GetRestoreInfos(nodePair.Key);
                // A frozen node with no restore information in the restored state keeps all its
                // tables.
                if (restoreInfos == null || restoreInfos.Count == 0) continue;

                // Table names are trimmed and compared ignoring case: a restore entry "Sales "
                // matches a result table "sales".
                var restoredTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (BaseResultRestoreInfo info in restoreInfos)
                {
                    if (info is TableResultRestoreInfo tableInfo && !string.IsNullOrWhiteSpace(tableInfo.TableName))
                    {
                        restoredTables.Add(tableInfo.TableName.Trim());
                    }
                }
                foreach (BaseResult result in nodeHandler.App.Results)
                {
                    if (result is TableReferenceResult tableResult && !string.IsNullOrWhiteSpace(tableResult.TableName)
                        && !restoredTables.Contains(tableResult.TableName.Trim()))
                    {
                        supersededTables.Add(tableResult.TableName);
                    }
                }
            }
            // All superseded tables go into one background drop task.
            if (supersededTables.Count > 0)
            {
                dropTasks.Add(DropTablesAsync(supersededTables));
            }

            // Thawed nodes are no longer frozen, so they are cleared here along with nodes that
            // were never frozen.
            foreach (var nodePair in AppNodes)
            {
                AppNodeHandler nodeHandler = nodePair.Value;
                if (nodeHandler?.App == null || nodeHandler.App.IsFrozen) continue;
                dropTasks.Add(nodeHandler.App.ClearResultsAndDropTables());
                nodeHandler.App.ClearProperties();
                nodeHandler.UpdateAll();
                clearedCount++;
            }

            // Blocks the caller until every drop has finished; the drop tasks log and collect
            // failures instead of throwing, so the results can be read afterwards.
            Task.WaitAll(dropTasks.ToArray());
            var notDropped = new List<string>();
            foreach (var dropTask in dropTasks)
            {
                notDropped.AddRange(dropTask.Result);
            }

            _Logger.Info("Results cleared ahead of a snapshot restore: {0} node(s) cleared, {1} thawed, {2} not thawed, {3} superseded frozen table(s), {4} table(s) not dropped.",
                clearedCount, thawed.Count, notThawed.Count, supersededTables.Count, notDropped.Count);
            return new SnapshotClearResult(thawed, notThawed, clearedCount, notDropped);
        }

        /// <summary>
        /// Drops each table on a pool thread and returns the names whose drop threw, after logging
        /// them.
        /// </summary>
        private Task<List<string>> DropTablesAsync(IReadOnlyList<string> tableNames)
        {
            // The database is captured before the task starts, so the worker uses the database
            // current at call time.
            var db = Database;
            return Task.Run(() =>
            {
                var failedTables = new List<string>();
                foreach (string tableName in tableNames)
                {
                    try
                    {
                        db.DropTableIfItExists(tableName);
                    }
                    catch (Exception ex)
                    {
                        _Logger.Warn(ex, "Could not drop table '{0}' ahead of a snapshot restore", tableName);
                        failedTables.Add(tableName);
                    }
                }
                return failedTables;
            });
        }

        /// <summary>
        /// Counts, without changing anything, the nodes with results that a restore would clear,
        /// plus the number of nodes frozen in the restored state. A node with results is counted
        /// unless it is frozen both now and in the restored state; for example, three nodes with
        /// results that are frozen in both, frozen only now, and not frozen give 2.
        /// </summary>
        public (int, int) CountSnapshotRestoreEffect(Project restored)
        {
            ArgumentNullException.ThrowIfNull(restored);

            var frozenInRestored = new HashSet<string>();
            foreach (var nodePair in restored.AppNodes)
            {
                if (nodePair.Value?.App != null && nodePair.Value.App.IsFrozen)
                {
                    frozenInRestored.Add(nodePair.Key);
                }
            }

            int affectedCount = 0;
            foreach (var nodePair in AppNodes)
            {
                BaseApp app = nodePair.Value?.App;
                if (app == null || app.Results == null || app.Results.Count == 0) continue;
                // Nodes without results are skipped above, so they never count as affected.
                if (!app.IsFrozen || !frozenInRestored.Contains(nodePair.Key))
                {
                    affectedCount++;
                }
            }
            return (affectedCount, frozenInRestored.Count);
        }

        /// <summary>
        /// Runs on the restored project after the switch. Parked files the snapshot claims are
        /// moved back into the backup directory, overwriting the current ones. The predecessor's
        /// backup files that the restored ResultRestore does not register, compared ignoring case,
        /// are discarded, with claimed ones parked again. Finally the snapshot directory is trimmed
        /// and frozen states without backup are taken back.
        /// </summary>
        public void CompleteSnapshotRestore(IEnumerable<string> predecessorBackupFiles)
        {
            ProjectSnapshot snapshot = Snapshot ?? throw new InvalidOperationException("A restored project carries the snapshot it was built from.");
            if (Database == null)
            {
                throw new InvalidOperationException("A restored project shares the database of its predecessor.");
            }

            string backupDir = Database.GetBackupLocation();
            string snapshotDir = Database.GetSnapshotLocation();
            // If the listing fails, the array stays empty and the move-back is simply skipped.
            string[] parkedFiles = Array.Empty<string>();
            try
            {
                if (Directory.Exists(snapshotDir))
                {
                    parkedFiles = Directory.GetFiles(snapshotDir);
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn(ex, "Could not list the snapshot directory '{0}'", snapshotDir);
            }

            foreach (string parkedFile in parkedFiles)
            {
                string name = Path.GetFileName(parkedFile);
                if (!snapshot.ClaimsBackupFile(name)) continue;
                try
                {
                    Directory.CreateDirectory(backupDir);
                    // Overwrite is on, so a backup file with the same name written after the
                    // snapshot is replaced by the snapshot's version.
                    File.Move(parkedFile, Path.Combine(backupDir, name), true);
                    _Logger.Info("Backup file '{0}' moved back from the snapshot directory.", name);
                }
                catch (Exception ex)
                {
                    _Logger.Warn(ex, "Could not move backup file '{0}' back from the snapshot directory", name);
                }
            }

            // A null ResultRestore gives an empty set, which makes every predecessor file a
            // candidate for discarding.
            var registeredFiles = new HashSet<string>(ResultRestore?.GetRegisteredBackupFiles() ?? new HashSet<string>(), StringComparer.OrdinalIgnoreCase);
            foreach (string file in predecessorBackupFiles ?? Array.Empty<string>())
            {
                if (!string.IsNullOrWhiteSpace(file) && !registeredFiles.Contains(file.Trim()))
                {
                    DiscardBackupFile(file);
                }
            }

            // Runs after the move-back, so files now back in the backup directory are removed from
            // the snapshot directory.
            ReconcileSnapshotDirectory();
            DiscardedFrozenStates = DiscardFrozenStateWithoutBackup();
            _Logger.Info("Snapshot restore completed on the file side; {0} frozen state(s) taken back.", DiscardedFrozenStates.Count);
        }


        /// <summary>
        /// Export-path conflicts abort the save before anything is written. Then directories are
        /// ensured, frozen states without backup taken back, parameters, results and project data
        /// pruned, and the save identity stamped. The metadata and the project are serialized, the
        /// zip is created if missing, and its entries are updated, removed and added in committed
        /// steps. Failures after the zip is written are logged, not thrown, because the file is
        /// already on disk.
        /// </summary>
        public void SaveProject(Version? overwriteTargetVersion = null)
        {
            var exportConflicts = GetExportPathConflicts();
            if (exportConflicts.Count > 0)
            {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ExportPathConflicts_SaveError, string.Join("\n", exportConflicts)), 100);
            }

            // Must precede CleanProjectData, which lists the backup directory, and
            // DirectoryInfo.GetFiles throws on a missing directory.
            EnsureDatabaseDirectories();

            // Runs before serialization, so the saved XML holds the thawed state.
            DiscardedFrozenStates = DiscardFrozenStateWithoutBackup();

            CleanProjectParameters();
            CleanProjectResults();
            // May delete or park backup files, so it runs before the observer computes which files
            // the zip needs.
            CleanProjectData();

            // stamp save identity before the instance is serialized
            LastSaveUserName = Application.ApplicationLicense.GetCurrentUser();
            // Stamped before ObjectToString, so both values land in the saved XML.
            LastSaveTicks = DateTime.Now.Ticks;

            // Create MetaData and Serialize
            ProjectMetadata metaData = new ProjectMetadata();
            metaData.ProjectVersion = Project.ProjectVersion;
            metaData.CreatedUnderProgramVersion = Application.ApplicationVersion;
            // Written with three components: new Version(2, 4, 1, 7) gives "2.4.1". LoadProject
            // refuses a file whose created-under version is newer than the running program, so
            // this stamp decides whether a program of the target version accepts the export.
            if (overwriteTargetVersion != null)
            {
                metaData.CreatedUnderProgramVersion = overwriteTargetVersion.ToString(3);
            }
            // The highest minimum version any app node declares, at least "1.0.0".
            metaData.MinimalProgramVersionRequired = GetMinimalRequiredProgramVersion(RootNode);
            // The thread's current culture is recorded, not ProjectCultureInfo.
            metaData.CultureName = CultureInfo.CurrentCulture.Name;
            String project_metadata_xml = OAAppFrame.Common.XMLFunctions.ObjectToString(metaData, Application.EXTRA_TYPES);

            /*
             * Save Project Object
             */
            String project_serialized_xml = OAAppFrame.Common.XMLFunctions.ObjectToString(this, Application.EXTRA_TYPES);

            /*
             * Delete obsolete backup files in Zip
             * Add new or modified backup files in Zip
            */

            // Find and handle backup files - all modified or new ones have to be added - all deleted ones (references) have to be removed
            var neededBFiles  = new SortedSet<string>();
            var neededBFilesWithFulPaths = new Dictionary<string, string>();
            // The observer works out, for the backup directory under the entry prefix "backup",
            // the entry keys needed and a key-to-file-path map.
            DataObserver.CalcNeededDictKeysForDirectory(this.Database.GetBackupLocation(), "backup", ref neededBFiles, ref neededBFilesWithFulPaths, false);

            SortedSet<string> obsoleteKeys = null;
            SortedSet<string> updateKeys = null;
            // With an empty backup directory both sets stay null, and stale backup entries are
            // then removed only by CleanupObsoleteBackupFilesZip.
            if (neededBFiles.Count > 0 && neededBFilesWithFulPaths.Count > 0)
            {
                obsoleteKeys = DataObserver.FindObsoleteKeys(neededBFiles);      // delete in any case
                updateKeys = DataObserver.FindUpdateKeys(neededBFilesWithFulPaths);    // update inculding new ones
            }

            // Liegt noch keine Projektdatei vor, wird sie zunächst mit leeren Einträgen erstellt
            MemoryStream streamMetadata = new MemoryStream(Encoding.Default.GetBytes(""));
            MemoryStream streamProject = new MemoryStream(Encoding.Default.GetBytes(""));
            // A new file is first written with empty "metadata" and "project" entries, so the
            // update below always works on an existing zip.
            if (!File.Exists(this.ProjectSaveFilePath))
            {
                // Write the Zip File
                using (ZipOutputStream zOut = new ZipOutputStream(File.Create(this.ProjectSaveFilePath)) { IsStreamOwner = true, UseZip64 = UseZip64.On })
                {
                    // Middle compression level for the two entries of the new zip.
                    zOut.SetLevel(5); // 0-9, 9 being the highest level of compression
                    zOut.Password = "<zip-password>";
                    ZipEntry entryMetadata = new ZipEntry("metadata");
                    ZipEntry entryProject = new ZipEntry("project");
                    entryMetadata.DateTime = DateTime.Now;
                    entryProject.DateTime = DateTime.Now;

                    zOut.PutNextEntry(entryMetadata);
                    StreamUtils.Copy(streamMetadata, zOut, new byte[4096]);
                    zOut.CloseEntry();
                    zOut.PutNextEntry(entryProject);
                    StreamUtils.Copy(streamProject, zOut, new byte[4096]);
                    zOut.CloseEntry();

                    zOut.Finish();
                    zOut.Close();
                }
            }

            // Open Existing File to update zip file
            using (ZipFile zip = new ZipFile(File.OpenRead(this.ProjectSaveFilePath))
                                { IsStreamOwner = true, UseZip64 = UseZip64.On })
            {
                // Encoding.Default is UTF-8 on current .NET, which matches the StreamReader
                // default that LoadProject uses to read these entries.
                streamMetadata = new MemoryStream(System.Text.Encoding.Default.GetBytes(project_metadata_xml));
                streamProject = new MemoryStream(System.Text.Encoding.Default.GetBytes(project_serialized_xml));

                // The password is set after BeginUpdate and applies to the entries added in this
                // update.
                zip.BeginUpdate();
                zip.Password = "<zip-password>";
                var metaSource = new CustomStaticDataSource();
                metaSource.SetStream(streamMetadata);
                var projectSource = new CustomStaticDataSource();
                projectSource.SetStream(streamProject);
                // Adding under an existing name replaces that entry in the update, so the metadata
                // and project entries are overwritten on every save.
                zip.Add(metaSource, "metadata", CompressionMethod.Deflated, true);
                zip.Add(projectSource, "project", CompressionMethod.Deflated, true);

                // Delete obsolete files first
                if (obsoleteKeys != null && obsoleteKeys.Count > 0)
                {
                    foreach (var removeableKey in obsoleteKeys)
                    {
                        try
                        {
                            // A failing delete, for example of an entry that is not there, is
                            // ignored.
                            zip.Delete(removeableKey);
                        }
                        catch { }
                    }
                }


                if (updateKeys != null && updateKeys.Count > 0)
                {
                    // Committing here makes the deletions final before the updated files are added
                    // again under their names.
                    if (zip.IsUpdating)
                    {
                        zip.CommitUpdate();
                        zip.BeginUpdate();
                    }

                    foreach (var updateKey in updateKeys)
                    {
                        // Only keys with a known source file can be written.
                        if (neededBFilesWithFulPaths.ContainsKey(updateKey))
                        {
                            string name = updateKey;
                            name = ZipEntry.CleanName(name);
                            // CleanName turns backslashes into forward slashes and strips a drive
                            // or leading slash; a trailing slash is removed as well, so the key
                            // names a file entry. Stored, since the backup files go in without
                            // compression.
                            if (name.EndsWith("/")) { name = name.Substring(0, name.Length - 1).Trim(); }
                            ZipAddEntryFromFile(zip, neededBFilesWithFulPaths[updateKey], name, CompressionMethod.Stored);
                        }
                    }
                }


                // add backup files, finally (ZipFile losts track of previously added entries,when they get explicitly deleted and readded)
                if (neededBFilesWithFulPaths.Count > 0)
                {
                    if (zip.IsUpdating)
                    {
                        zip.CommitUpdate();
                        zip.BeginUpdate();
                    }

                    // This pass adds every needed file, not only those reported as updates.
                    foreach (var fileKey in neededBFilesWithFulPaths.Keys)
                    {
                        string name = fileKey;
                        name = ZipEntry.CleanName(name);
                        if (name.EndsWith("/")) { name = name.Substring(0, name.Length - 1).Trim(); }
                        // FindEntry ignores case here, so a file already in the zip under other
                        // casing is not added twice.
                        if (zip.FindEntry(name, true) < 0)
                        {
                            ZipAddEntryFromFile(zip, neededBFilesWithFulPaths[fileKey], name, CompressionMethod.Stored);
                        }
                    }
                }

                // Remove backup entries that are no longer registered
                if (zip.IsUpdating) { zip.CommitUpdate(); zip.BeginUpdate(); }
                // Runs after a commit, so the enumeration inside sees every entry written so far.
                CleanupObsoleteBackupFilesZip(zip, this.ProjectData);

                // Only this commit and Close finish the file; an exception before it propagates as
                // a failed save.
                zip.CommitUpdate();
                zip.Close();
            }

            // Everything below runs after a successful write — a failing post-save step
            // must not surface as a save failure, the project file is on disk
            try
            {
                // Reset File Observer
                DataObserver.Reset();
                // The observer is rebuilt from the backup directory just written, so the next save
                // compares against this state.
                DataObserver.ImportFolder(this.Database.GetBackupLocation(), "backup", false);

                // Safe the Initial Project Location
                this.Application.InitialProjectFolder = Path.GetDirectoryName(this.ProjectSaveFilePath);

                // Save Application Setup
                this.Application.Save();
            }
            catch (Exception ex)
            {
                _Logger.Warn(ex, "Project '{0}' was saved, but the follow-up work did not complete", this.ProjectSaveFilePath);
            }
        }

        /// <summary>
        /// Default for compression Method Zip.CompressionMethod cmpMethod = Zip.CompressionMethod.Deflated
        /// CompressionMethod = [Store (0), Shrunk (1), Reduced1 (2), Reduced2 (3), Reduced3 (4), Reduced4 (5), Imploded (6), Tokenized (7), Deflated (8), Deflated64 (9), PKImploding (10), BZip2 (12), LZMA (14), Terse (18), LZ77 (19), WavPack (97), PPMd (98), WzAES (99)]
        /// </summary>
        /// <param name="zip"></param>
        /// <param name="fileName"></param>
        /// <param name="entryName"></param>
        /// <param name="cmpMethod"></param>
        private void ZipAddEntryFromFile(ZipFile zip, string fileName, string entryName, CompressionMethod cmpMethod = CompressionMethod.Deflated)
        {
            // Returns silently for a null zip, a missing file or a blank entry name, and starts an
            // update when none is open.
            if (zip == null) return;
            if (string.IsNullOrWhiteSpace(fileName) || !System.IO.File.Exists(fileName.Trim())) return;
            if (string.IsNullOrWhiteSpace(entryName)) return;

            if (!zip.IsUpdating)
            {
                zip.BeginUpdate();
            }

            // The whole file is copied into memory, because the data source is read only at commit
            // time; memory use equals the file size.
            MemoryStream msInput = new MemoryStream();
            using (FileStream file = File.OpenRead(fileName))
            {
                file.CopyTo(msInput);
            }
            msInput.Seek(0, SeekOrigin.Begin);
            CustomStaticDataSource staticDataSource = new CustomStaticDataSource();
            staticDataSource.SetStream(msInput);
            // An entry with the same name is replaced within the update.
            zip.Add(staticDataSource, entryName, cmpMethod, true);
        }



        /// <summary>
        /// Collects every file entry under "backup/" ending in ".oabk", with the prefix
        /// case-sensitive and the extension not, removes from that set each one still named by
        /// ProjectData or registered by ResultRestore, and deletes the rest. Example:
        /// "backup/x.oabk" survives while any node registers "x.oabk".
        /// </summary>
        private void CleanupObsoleteBackupFilesZip(ZipFile zip, SerializableDictionary<String, HashSet<String>> pData)
        {
            if (zip == null || zip.Count == 0) return;
            Dictionary<String, ZipEntry> zipEntries = new Dictionary<string, ZipEntry>();
            foreach (ZipEntry zipEntry in zip)
            {
                // Entries outside "backup/" or with other extensions are never deleted here.
                if (zipEntry.IsFile && zipEntry.Name.StartsWith("backup/") && zipEntry.Name.Trim().ToLower().EndsWith(".oabk"))
                {
                    zipEntries.Add(zipEntry.Name, zipEntry);
                }
            }
            if (zipEntries.Count == 0) return;

            // Names are matched exactly as "backup/" plus the registered file name, so a
            // registration with different casing does not protect an entry.
            foreach (string nodeID in pData.Keys)
            {
                foreach (string backupFile in pData[nodeID])
                {
                    zipEntries.Remove(string.Format("backup/{0}", backupFile));
                }
            }

            // ResultRestore files are kept even when no node lists them in ProjectData.
            foreach (string backupFile in ResultRestore.GetRegisteredBackupFiles())
            {
                zipEntries.Remove(string.Format("backup/{0}", backupFile));
            }

            foreach (var zipEntry in zipEntries.Values)
            {
                try { zip.Delete(zipEntry); }
                catch { }
            }

        }

        /// <summary>
        /// Collects the minimum versions of all app nodes below nodeHandler plus "1.0.0" and
        /// returns the highest; e.g. apps needing "1.2.0" and "1.3.0" give "1.3.0", and a tree
        /// without apps gives "1.0.0".
        /// </summary>
        private string GetMinimalRequiredProgramVersion(BaseNodeHandler nodeHandler)
        {
            var versionStrings = new List<string> { "1.0.0" };
            GetMinimalRequiredProgramVersion(nodeHandler, in versionStrings);
            // The comparer swaps its arguments, so the list sorts in descending order and index 0
            // holds the highest version.
            versionStrings.Sort((a, b) => ProjectMetadata.CompareVersions(b, a));
            return versionStrings[0];
        }

        /// <summary>
        /// The in modifier only keeps the reference from being reassigned; the list itself is
        /// filled in place. Recursion depth equals the depth of the node tree.
        /// </summary>
        private void GetMinimalRequiredProgramVersion(BaseNodeHandler nodeHandler, in List<string> versions)
        {
            var appHandler = nodeHandler as AppNodeHandler;

            if (appHandler != null)
            {
                string appMinVersion = appHandler.App.MinRequiredApplicationVersion;
                versions.Add(appMinVersion);
            }

            foreach (BaseNodeHandler childHandler in nodeHandler.Children)
            {
                GetMinimalRequiredProgramVersion(childHandler, in versions);
            }
        }

        /// <summary>
        /// "C:\p\Demo.oax" gives "C:\p\Demo.lck"; a blank path is returned unchanged.
        /// </summary>
        public static string GetLockFilePath(string path)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                return Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + ".lck");
            }
            else
            {
                return path;
            }
        }

        /// <summary>
        /// Runs only when no lock is held, which by way of ProjectIsLocked also deletes a leftover
        /// lock file nobody holds open. The file gets a line with user, machine, local time and,
        /// under a custom database root, the database folder, then a line with the MD5 of
        /// "MACHINE|USER". The handle kept open afterwards makes delete attempts on the file fail,
        /// which is how ProjectIsLocked recognizes a held lock.
        /// </summary>
        private static void LockProject(string path, Application application, string md5Cache)
        {
            // nur setzen wenn nicht schon gesperrt
            if (ProjectIsLocked(path, application) == false)
            {
                string customRootDir = application.SystemSettings.GetCustomDatabaseRootDir();
                string cachePath = null;
                if (!string.IsNullOrWhiteSpace(customRootDir))
                {
                    cachePath = string.Format("\r\nDB root dir | {0}", Path.Combine(customRootDir, md5Cache));
                }

                // Machine and user are trimmed and upper-cased before hashing, with fixed
                // fallbacks for blanks; IsOwnLockFile must repeat exactly this or its comparison
                // fails.
                List<string> lockFileContent = new List<string>();
                string machineName = System.Environment.MachineName;
                string userName = application.ApplicationLicense.GetCurrentUser();
                if (!string.IsNullOrWhiteSpace(machineName)) { machineName = machineName.Trim().ToUpper(); } else { machineName = "UNKNOWN_MACHINE"; }
                if (!string.IsNullOrWhiteSpace(userName)) { userName = userName.Trim().ToUpper(); } else { userName = "UNKNOWN_USER"; }
                string identiferMd5 = ApplicationLogic.Helper.StringHelper.GetMD5HashString(string.Format("{0}|{1}", machineName, userName));

                // Placeholder order is user, machine, time, then the optional database-root part,
                // which begins with a line break and so adds its own line to the file.
                lockFileContent.Add(string.Format("{0} @ {3} | {1}{2}", userName, System.DateTime.Now.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"), cachePath, machineName));   // 0. Zeile
                lockFileContent.Add(string.Format("MD5:={0}", identiferMd5));   // 1. Zeile fix
                lock (_lockFileHandleLock)
                {
                    ReleaseProjectLockHandle();                                     // release any old handle on lockfile first
                    File.WriteAllText(GetLockFilePath(path), string.Join("\r\n", lockFileContent));   // create the file
                    // The default FileShare.Read of this handle lets readers open the file only
                    // with write sharing allowed, which GetProjectLockInfo does.
                    _lockFileHandle = new FileStream(GetLockFilePath(path), FileMode.Open, FileAccess.ReadWrite);  // acquire an exclusive handle on the file
                }
            }
        }

        /// <summary>
        /// Static and idempotent: it closes whatever lock handle the process holds, whichever
        /// project it belongs to.
        /// </summary>
        public static void ReleaseProjectLockHandle() 
        {
            lock (_lockFileHandleLock)
            {
                if (_lockFileHandle != null)
                {
                    _lockFileHandle.Close();
                    _lockFileHandle.Dispose();
                    _lockFileHandle = null;
                }
            }
        }

        /// <summary>
        /// The lock file is deleted only after the handle is released; while the handle is open,
        /// the delete inside ProjectIsLocked fails and the file counts as locked. Every exception
        /// is swallowed.
        /// </summary>
        public static void UnlockProject(string path, Application application)
        {
            try
            {
                if (ProjectIsLocked(path, application) == true)
                {
                    ReleaseProjectLockHandle();
                    File.Delete(GetLockFilePath(path));
                }
            }
            catch { }
        }

        /// <summary>
        /// True when the lock file's "MD5:=" line equals the hash of this machine and license user,
        /// normalized as in LockProject; a file with only one line, or without that line, gives
        /// false.
        /// </summary>
        private static bool IsOwnLockFile(string path, Application application)
        {
            string contents = string.Empty;
            contents = GetProjectLockInfo(path, true);

            string identifierInFile = string.Empty;

            if (!string.IsNullOrWhiteSpace(contents) && contents.Contains("\r\n"))
            {
                string[] lines = contents.Split("\r\n");

                foreach (string line in lines)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        if (line.StartsWith("MD5:="))
                        {
                            identifierInFile = line.Replace("MD5:=", "").Trim();
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(identifierInFile))
                    {
                        break;
                    }
                }
            }

            // A missing identifier compares as not our own.
            if (!string.IsNullOrWhiteSpace(identifierInFile))
            {
                string machineName = System.Environment.MachineName;
                string userName = application.ApplicationLicense.GetCurrentUser();
                if (!string.IsNullOrWhiteSpace(machineName)) { machineName = machineName.Trim().ToUpper(); } else { machineName = "UNKNOWN_MACHINE"; }
                if (!string.IsNullOrWhiteSpace(userName)) { userName = userName.Trim().ToUpper(); } else { userName = "UNKNOWN_USER"; }
                string identifier = ApplicationLogic.Helper.StringHelper.GetMD5HashString(string.Format("{0}|{1}",machineName, userName));
                if (identifier.Equals(identifierInFile))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A lock counts as held only if the lock file exists and cannot be deleted. Deleting
        /// succeeds for a file nobody holds open, so calling this clears a leftover lock and
        /// reports false; a delete that throws, or a file still present afterwards, reports true.
        /// </summary>
        private static bool ProjectIsLocked(string path, Application application)
        {
            if (File.Exists(GetLockFilePath(path)) == true)
            {
                // Versuch die Datei zu löschen
                try
                {
                    // This delete attempt is the test itself, and it has a side effect on the
                    // disk.
                    File.Delete(GetLockFilePath(path));
                }
                catch (Exception)
                {
                    return true;
                }

                // Prüfen ob sie noch Da ist, weil nicht wegzubekommen
                if (File.Exists(GetLockFilePath(path)))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// A missing lock file gives an empty string. With flagComplete the whole content is
        /// returned; otherwise the first non-blank line that is not the "MD5:=" line, trimmed,
        /// which is the user, machine and time line. Content without a line break is returned whole
        /// either way.
        /// </summary>
        private static string GetProjectLockInfo(string path, bool flagComplete = false)
        {
            string contents = string.Empty;
            if (File.Exists(GetLockFilePath(path)))
            {
                using (var stream = new FileStream(GetLockFilePath(path), FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        contents = reader.ReadToEnd();
                    }
                }
            }

            // Only the short form needs the content split; IsOwnLockFile asks for the complete
            // text.
            if (!flagComplete)
            {
                if (!string.IsNullOrWhiteSpace(contents) && contents.Contains("\r\n"))
                {
                    var lines = contents.Split("\r\n");
                    foreach (var line in lines)
                    {
                        if (!string.IsNullOrWhiteSpace(line))
                        {
                            if (!line.StartsWith("MD5:="))
                            {
                                return line.Trim();
                            }
                        }
                    }
                }
            }

            return contents;
        }

        // --------- Culture ----------
        public CultureInfo GetCultureForExecution()
        {
            // Project culture first, then the application's startup culture, then the thread's
            // current culture.
            return ProjectCultureInfo ?? Application?.CultureInfoStartup ?? CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// Only a fully qualified path is kept, trimmed; a relative value such as "data\out", or a
        /// blank one, resets the working directory to null.
        /// </summary>
        public void SetWorkingDirectory(string path)
        {
            if (!string.IsNullOrWhiteSpace(path) && Path.IsPathFullyQualified(path.Trim()))
            {
                ProjectWorkingDirectory = path.Trim();
            }
            else
            {
                ProjectWorkingDirectory = null;
            }
        }

        /// <summary>
        /// Wechselt imperativ in das effektive Arbeitsverzeichnis des Projekts.
        /// Gelingt das nicht, wird abgebrochen statt heimlich im aktuellen Verzeichnis weiterzuarbeiten.
        /// </summary>
        public void EnterWorkingDirectory()
        {
            // Changes the process-wide current directory, so it affects every thread. A set
            // working directory wins and must exist; otherwise the project file's folder is used
            // and must exist. With neither, the current directory stays as it is.
            if (!string.IsNullOrWhiteSpace(ProjectWorkingDirectory))
            {
                string workingDirectory = Path.GetFullPath(ProjectWorkingDirectory);
                if (!Directory.Exists(workingDirectory))
                {
                    throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ProjectWorkingDirectoryNotFound, workingDirectory), 100);
                }
                Directory.SetCurrentDirectory(workingDirectory);
                return;
            }

            // Falls back to the folder of the project file when no working directory is set.
            if (!string.IsNullOrWhiteSpace(ProjectSaveFilePath))
            {
                string fileProjectDirectory = Path.GetDirectoryName(ProjectSaveFilePath);
                if (!string.IsNullOrEmpty(fileProjectDirectory) && !Directory.Exists(fileProjectDirectory))
                {
                    throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ProjectFileDirectoryNotFound, fileProjectDirectory), 100);
                }
                Directory.SetCurrentDirectory(fileProjectDirectory);
            }
        }

        /// <summary>
        /// A name that resolves sets both the culture and the stored name and returns true, e.g.
        /// "de-DE". A name that does not resolve returns false and leaves both as they were. A
        /// blank name selects the application's startup culture, or the thread's current culture,
        /// clears the stored name and returns false.
        /// </summary>
        public bool SetCultureInfo(String name)
        {
            // Within the project there are different translations possible, so a local language setting can be applied. 
            // This function tries to set the local languauge setting as chosen by the user in the UI
            if (!string.IsNullOrWhiteSpace(name))
            {
                name = name.Trim();
                try
                {
                    var cultureInfo = CultureInfo.GetCultureInfo(name);
                    ProjectCultureInfo = cultureInfo;
                    ProjectCultureInfoName = name;
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            // use application startup culture if not set
            if (Application != null && Application.CultureInfoStartup != null)
            {
                // Application can still be null here when the culture is set before the project is
                // wired to it.
                ProjectCultureInfo = Application.CultureInfoStartup;
            }
            else
            {
                ProjectCultureInfo = CultureInfo.CurrentCulture;
            }

            // Cleared so the next save stores no name and the fallback applies again after reload.
            ProjectCultureInfoName = string.Empty;
            return false;
        }


        /// <summary>
        /// Reads a project file into an object without locking it, opening a database or stamping
        /// this run's environment, so the save path, application and versions stay unset. The same
        /// version checks and conversion as in LoadProject run, reporting conversion progress to a
        /// task of its own.
        /// </summary>
        public static Project DeserializeProjectFile(string path)
        {
            Project ourProject = null;
            if (File.Exists(path) == false)
            {
                throw new OAException(string.Format(
                    Application.LanguageHandler.AllText.Messages.Errors.T1_FileNotExist, path), 100);
            }

            string project_serialized_xml = "";
            string project_version = "";
            using (ZipFile zip = new ZipFile(File.OpenRead(path))
                                                    { IsStreamOwner = true, UseZip64 = UseZip64.On })
            {
                zip.Password = "<zip-password>";
                ZipEntry entryMetadata = zip.GetEntry("metadata");
                using (MemoryStream sMs = new MemoryStream())
                {
                    zip.GetInputStream(entryMetadata).CopyTo(sMs);
                    sMs.Seek(0, SeekOrigin.Begin);
                    StreamReader r = new StreamReader(sMs);
                    string project_metadata_xml = r.ReadToEnd();
                    ProjectMetadata metaData = XMLFunctions.StringToObject(project_metadata_xml, typeof(ProjectMetadata), Application.EXTRA_TYPES) as ProjectMetadata;

                    // CompareVersions returning 1 means the first version is newer: a file that
                    // needs "2.1.0" is refused by a "2.0.5" program with an informational
                    // OAException, code 1000.
                    if (ProjectMetadata.CompareVersions(metaData.MinimalProgramVersionRequired, Application.ApplicationVersion) == 1)
                    {
                        throw new OAException(string.Format(
                            Application.LanguageHandler.AllText.Messages.Informations.T2_ProjectRequiresVersionX, path, metaData.MinimalProgramVersionRequired), 1000);
                    }

                    // The same test applies to the version the file was saved under, so a file
                    // written by a newer program is refused even when its minimum would be met.
                    if (ProjectMetadata.CompareVersions(metaData.CreatedUnderProgramVersion, Application.ApplicationVersion) == 1)
                    { 
                        throw new OAException(string.Format(
                            Application.LanguageHandler.AllText.Messages.Informations.T2_ProjectCreatedUnderNewerVersion, path, metaData.CreatedUnderProgramVersion), 1000);
                    }

                    project_version = metaData.ProjectVersion;
                }
                ZipEntry entryProject = zip.GetEntry("project");
                using (MemoryStream sMs = new MemoryStream())
                {
                    zip.GetInputStream(entryProject).CopyTo(sMs);
                    sMs.Seek(0, SeekOrigin.Begin);
                    using (StreamReader r = new StreamReader(sMs))
                    {
                        project_serialized_xml = r.ReadToEnd();
                    }
                }

                // Any difference, older or newer, runs the converter between the stored and the
                // current format version.
                if (ProjectMetadata.CompareVersions(project_version, Project.ProjectVersion) != 0)
                {
                    // Convert Serialized Project Data
                    NonCancelableTask task = new NonCancelableTask();
                    int steps = ProjectConverter.GetRequiredConversionSteps(project_version, Project.ProjectVersion);
                    task.AddProgressSteps(steps);
                    project_serialized_xml = ProjectConverter.Convert(project_serialized_xml, project_version, Project.ProjectVersion, task);
                }

                // Create our Project Object
                ourProject = XMLFunctions.StringToObject(project_serialized_xml, typeof(Project), Application.EXTRA_TYPES) as Project;
            }

            // Null when the XML does not deserialize into a Project.
            return ourProject;
        }

        

        /// <summary>
        /// Refuses missing or locked files, locks the file unless only the object is wanted, checks
        /// the metadata versions, converts and deserializes the project and stamps this run's
        /// environment. With flagObjectOnly it returns at that point. Otherwise it cleans up a
        /// legacy data folder, opens the database, clears any leftover snapshot directory, rebuilds
        /// the nodes, extracts the backup files, re-imports them into the observer and takes back
        /// frozen states without backup. Any exception unlocks the path and is rethrown.
        /// </summary>
        public static Project LoadProject(string path, Application application, BaseNonCancelableTask task, bool flagObjectOnly = false)
        {
            _Logger.Debug("Load Project from '" + path + "'");
            
            Project ourProject = null;
            if (File.Exists(path) == false)
            {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_FileNotExist, path), 100);
            }

            // ProjectIsLocked deletes a lock file nobody holds, so only a lock held open by
            // another process stops the load here.
            if (ProjectIsLocked(path, application) == true)
            {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Informations.T2_ProjectIsLocked, path, GetProjectLockInfo(path, false)), 100);
            }

            // "~" plus the MD5 of session id, "|" and the project name; it names the database
            // folder under a custom root and is recorded in the lock file.
            string fileName = GetDataFolderName(ApplicationLogic.Helper.StringHelper.GetMD5HashString(ApplicationLogic.Application.SessionID.ToString() + "|" + System.IO.Path.GetFileNameWithoutExtension(path)));
            // An object-only load takes no lock, since no database is opened for this project.
            if (!flagObjectOnly)
            {
                LockProject(path, application, fileName);
            }

            // Everything after the lock is inside this try, so a failing load never leaves its
            // lock behind.
            try
            {
                string project_serialized_xml = "";
                string project_version = "";
                string createdUnderOaxVersion = "";
                string projectMinRequiredOaxVersion = "";
                using (ZipFile zip = new ZipFile(File.OpenRead(path))
                    { IsStreamOwner = true, UseZip64 = UseZip64.On })
                {
                    zip.Password = "<zip-password>";
                    ZipEntry entryMetadata = zip.GetEntry("metadata");
                    
                    using (MemoryStream sMs = new MemoryStream())
                    {
                        zip.GetInputStream(entryMetadata).CopyTo(sMs);
                        sMs.Seek(0, SeekOrigin.Begin);
                        StreamReader r = new StreamReader(sMs);
                        string project_metadata_xml = r.ReadToEnd();
                        ProjectMetadata metaData = XMLFunctions.StringToObject(project_metadata_xml, typeof(ProjectMetadata), Application.EXTRA_TYPES) as ProjectMetadata;

                        if (ProjectMetadata.CompareVersions(metaData.MinimalProgramVersionRequired, Application.ApplicationVersion) == 1)
                        {
                            throw new OAException(string.Format(
                                Application.LanguageHandler.AllText.Messages.Informations.T2_ProjectRequiresVersionX, path, metaData.MinimalProgramVersionRequired), 1000);
                        }

                        if (ProjectMetadata.CompareVersions(metaData.CreatedUnderProgramVersion, Application.ApplicationVersion) == 1)
                        { 
                            throw new OAException(string.Format(
                                Application.LanguageHandler.AllText.Messages.Informations.T2_ProjectCreatedUnderNewerVersion, path, metaData.CreatedUnderProgramVersion), 1000);
                        }

                        project_version = metaData.ProjectVersion;
                        createdUnderOaxVersion = metaData.CreatedUnderProgramVersion;
                        projectMinRequiredOaxVersion = metaData.MinimalProgramVersionRequired;
                    }
                    ZipEntry entryProject = zip.GetEntry("project");
                    using (MemoryStream sMs = new MemoryStream())
                    {
                        zip.GetInputStream(entryProject).CopyTo(sMs);
                            sMs.Seek(0, SeekOrigin.Begin);
                            using (StreamReader r = new StreamReader(sMs))
                            {
                                project_serialized_xml = r.ReadToEnd();
                            }
                    }

                    // Records whether conversion ran, so ProjConvInfo is only set for converted
                    // files.
                    bool flagHasAlreadyBeenConverted = false;
                    if (ProjectMetadata.CompareVersions(project_version, Project.ProjectVersion) != 0)
                    {
                        // Convert Serialized Project Data
                        int steps = ProjectConverter.GetRequiredConversionSteps(project_version, Project.ProjectVersion);
                        task.AddProgressSteps(steps);
                        project_serialized_xml = ProjectConverter.Convert(project_serialized_xml, 
                                                    project_version, Project.ProjectVersion, task);
                        // The task receives the conversion steps added just before the conversion.
                        flagHasAlreadyBeenConverted = true;
                    }

                    // Create our Project Object
                    ourProject = XMLFunctions.StringToObject(project_serialized_xml, typeof(Project), Application.EXTRA_TYPES) as Project;

                    // Stamp this run's environment onto the project
                    ourProject.ApplyStateAfterDeserialize(application, path, createdUnderOaxVersion, projectMinRequiredOaxVersion);

                    // Stamp conversion info if conversion was needed
                    if (flagHasAlreadyBeenConverted)
                    {
                        // Lets the caller report the conversion from one format version to the
                        // other, using the path stamped on the project.
                        ourProject.ProjConvInfo = new ProjectConversionInfo()
                        {
                            Path = ourProject.ProjectSaveFilePath,
                            ProjectVersionFrom = project_version,
                            ProjectVersionTo = Project.ProjectVersion,
                            CreatedUnderOAxVersion = createdUnderOaxVersion,
                        };
                    }


                    // Only the object was requested — no database available
                    if (flagObjectOnly)
                    {
                        // leave the project data folder alone - the previously opened project uses it
                        zip.Close();
                        // Returns before any folder is touched; no database is opened and no
                        // backup file extracted.
                        return ourProject;
                    }

                    // Jetzt erst, nachdem der Alte Proj FileName nicht mehr gebraucht wird, wird auf den Datenordner zugegriffen (CustomDB)
                    string rootDir = application.SystemSettings.GetCustomDatabaseRootDir();
                    // Runs before the database is opened, whichever database root is configured.
                    CleanupLegacyDataDirectory(ourProject.ProjectSaveFilePath);
                    if (!string.IsNullOrWhiteSpace(rootDir))
                    {
                        // Under a custom root the database goes into the session-and-project
                        // folder and is recorded in the history; a failure here ends the load.
                        ourProject.OpenDatabase(Path.Combine(rootDir, fileName));
                        application.CustDBFolderHistory.AddFolderPath(Path.Combine(rootDir, fileName));
                        application.SaveCustomDBFolderHistory();
                    }
                    else
                    {
                        // Without a custom root the database lives in "~Name" next to the project
                        // file; OpenDatabase throws if another session still holds it and
                        // otherwise starts over with a fresh directory.
                        string dataDir = GetProjectDataDirectory(ourProject.ProjectSaveFilePath);
                        ourProject.OpenDatabase(dataDir);
                        try
                        {
                            application.CustDBFolderHistory.AddFolderPath(dataDir);
                            application.SaveCustomDBFolderHistory();
                        }
                        catch (Exception ex)
                        {
                            _Logger.Warn(ex, "Could not register the project data directory '{0}' with the cleanup history", dataDir);
                        }
                    }

                    // The snapshot directory belongs exclusively to this one loaded project;
                    // one left behind by an earlier run is removed.
                    ourProject.ClearSnapshotDirectory();

                    // Rebuild nodes
                    ourProject.RootNode.RebuildNodesAfterLoad(ourProject, true, false);

                    // Restore all Backup Files
                    string locationDB = ourProject.Database.GetDatabaseLocation();
                    // Every file entry under "backup/" is extracted, not only the ones ProjectData
                    // names.
                    foreach (ZipEntry zipEntry in zip)
                    {
                        if (zipEntry.IsFile && zipEntry.Name.StartsWith("backup/"))
                        {
                            // Only the file name is kept, so any subfolders inside the zip are
                            // flattened into one backup directory, and File.Create overwrites
                            // files of the same name.
                            string filename = Path.GetFileName(zipEntry.Name);
                            string filenameComplete = Path.Combine(Path.Combine(locationDB, "backup"), filename);

                            byte[] buffer = new byte[4096];
                            // Created on demand, since the freshly opened database may not have
                            // the folder yet.
                            if (!Directory.Exists(Path.Combine(locationDB, "backup")))
                            {
                                Directory.CreateDirectory(Path.Combine(locationDB, "backup"));
                            }
                            
                            using (Stream zipStream = zip.GetInputStream(zipEntry))
                            {
                                using (Stream fsOutput = File.Create(filenameComplete))
                                {
                                    StreamUtils.Copy(zipStream, fsOutput, buffer);
                                }
                            }
                        }
                    }

                    // Set / Update from folder the Data observer file
                    ourProject.DataObserver.ImportFolder(Path.Combine(locationDB, "backup"), "backup", false);

                    // A frozen state whose backup file is gone is taken back at once
                    ourProject.DiscardedFrozenStates = ourProject.DiscardFrozenStateWithoutBackup();

                    // Safe the Initial Project File Location
                    application.InitialProjectFolder = Path.GetDirectoryName(ourProject.ProjectSaveFilePath);

                    // Zip schließen
                    zip.Close();

                    return ourProject;
                }
            }
            catch (Exception)
            {
                // The lock taken above is released for any failure, and the original exception is
                // rethrown.
                UnlockProject(path, application);
                throw;
            }
        }

        /// <summary>
        /// Adapter that hands a stream to ZipFile.Add. The stream is only read when the update is
        /// committed, so it must stay open until then; GetSource returns the same stream on every
        /// call.
        /// </summary>
        public class CustomStaticDataSource : IStaticDataSource
        {
            private Stream _stream;
            // Implement method from IStaticDataSource
            public Stream GetSource()
            {
                return _stream;
            }

            // Call this to provide the memorystream
            public void SetStream(Stream inputStream)
            {
                // Rewinds to the start, so a stream just written to is read from its first byte at
                // commit time.
                _stream = inputStream;
                _stream.Position = 0;
            }
        }
    }
}
