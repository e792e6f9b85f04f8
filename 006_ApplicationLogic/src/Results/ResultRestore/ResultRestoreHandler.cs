/*
 * Keeps, for each tree node, the records needed to rebuild its table, chart, text and shadow-table
 * results from backup files, writes those files on background tasks and rebuilds results from
 * them. Backup creation starts with CreateResultBackupFile or CreateShadowBackupFiles, whose tasks
 * register a restore info in RestoreInfoDict, mark a create job as running, write the file and
 * then unmark the job. Restoring goes through RestoreResults, which handles shadow tables first
 * and then the other results in ascending Index, marking each one as a running restore job while
 * it works. Four locks each guard one collection: the two job maps, the restore-info dictionary
 * and the exception list. Failures while writing a backup are recorded in JobExceptions, while
 * failures during a restore are caught and dropped.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.Collections.Generic;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

using NLog;

using OAAppFrame.GeneralTypes;

using ApplicationLogic;

using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;

using ApplicationLogic.Tree;

using ApplicationLogic.Assignments;

using ApplicationLogic.ParameterSignatures;

using ApplicationLogic.Helper;

namespace ApplicationLogic.Results.ResultRestore
{
    /// <summary>
    /// XmlSerializer writes only public read/write members, so RestoreInfoDict is the only member
    /// shown here that it stores; the job maps, the counter and the exception list start out empty
    /// on every new instance.
    /// </summary>
    [Serializable()]
    public class ResultRestoreHandler
    {
        /// <summary>
        /// Counts results recreated since construction; each restore method increments it only
        /// after the result has been created, and nothing shown resets it.
        /// </summary>
        private int _restoreJobsDone = 0;

        #region discoverable members

        /// <summary>
        /// Keyed by trimmed node ID, each value holds that node's restore infos; duplicates are
        /// kept out by Contains, which relies on the equality the info types define. All writes go
        /// through the registration and clearing methods under dictLock.
        /// </summary>
        public SerializableDictionary<string, HashSet<BaseResultRestoreInfo>> RestoreInfoDict { get; set; } = new SerializableDictionary<string, HashSet<BaseResultRestoreInfo>>();
        /// <summary>
        /// Returns the live dictionary itself rather than a snapshot; keys combine the creating
        /// method's name with the backup file name, for example
        /// "CreateTableResultBackupFileAsync(): x.oabk".
        /// </summary>
        [XmlIgnore]
        //key, (bakFile, exception)
        public Dictionary<string, Tuple<string, Exception>> JobExceptions { get { return _jobExceptions; } }
        #endregion

        #region PrivateMembers
        /// <summary>
        /// Only AddJobException adds to this and only ClearJobExceptions empties it, both under
        /// exceptionLock.
        /// </summary>
        private Dictionary<string, Tuple<string, Exception>> _jobExceptions = new Dictionary<string, Tuple<string, Exception>>();

        /// <summary>
        /// Node ID mapped to the result names being restored right now; a node's key is removed as
        /// soon as its set empties, so a present key always means at least one running job.
        /// </summary>
        private Dictionary<string, HashSet<string>> _currentRestoreJobs = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// Same layout as _currentRestoreJobs, but for backups being written; filled and emptied by
        /// the create tasks.
        /// </summary>
        private Dictionary<string, HashSet<string>> _currentCreateBackupJobs = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Each lock guards exactly one collection (restore jobs, create jobs, RestoreInfoDict,
        /// exceptions), and no shown method takes one of them while holding another.
        /// </summary>
        private readonly object restoreJobLock = new();
        private readonly object createJobLock = new();
        private readonly object dictLock = new();
        private readonly object exceptionLock = new();

        /// <summary>
        /// All logging goes through this shared logger; each call site uses the null-conditional
        /// operator.
        /// </summary>
        private static readonly Logger _Logger = LogManager.GetLogger("Project");

        #endregion PrivateMembers

        #region private methods
        /// <summary>
        /// Removes every recorded backup-creation failure so later failures can be told apart from
        /// earlier ones.
        /// </summary>
        public void ClearJobExceptions()
        {
            lock (exceptionLock)
            {
                _jobExceptions.Clear();
            }
        }
        /// <summary>
        /// Ignores blank keys, blank file names and a null exception; TryAdd keeps the first
        /// exception stored for a key, so a second failure of the same backup file does not replace
        /// the earlier entry.
        /// </summary>
        internal void AddJobException(string key, string bakFile, Exception ex)
        {
            if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(bakFile) || ex == null)
            {
                return;
            }
            lock (exceptionLock)
            {
                _jobExceptions.TryAdd(key, new Tuple<string, Exception>(bakFile, ex));
            }
        }

        /// <summary>
        /// Marks one (NodeID, ResultName) pair as restoring, creating the node's set on first use;
        /// because the set ignores duplicates, two concurrent restores of one result count once and
        /// the first removal clears it. Names are used untrimmed here, while the query methods trim
        /// their arguments, so they match only because the registration methods store trimmed
        /// values.
        /// </summary>
        private void AddCurrentRestoreJob(BaseResultRestoreInfo resInf)
        {
            if (_currentRestoreJobs == null || resInf == null || string.IsNullOrWhiteSpace(resInf.NodeID) || string.IsNullOrWhiteSpace(resInf.ResultName)) { return; }
            lock (restoreJobLock)
            {
                if (!_currentRestoreJobs.ContainsKey(resInf.NodeID)) { _currentRestoreJobs.Add(resInf.NodeID, new HashSet<string>()); }
                _currentRestoreJobs[resInf.NodeID].Add(resInf.ResultName);
            }
        }

        /// <summary>
        /// Create-job counterpart of AddCurrentRestoreJob, with the same guards and duplicate
        /// behaviour; a null info, as returned by a failed registration, is silently ignored.
        /// </summary>
        private void AddCurrentCreateBackupJob(BaseResultRestoreInfo resInf)
        {
            if (_currentCreateBackupJobs == null || resInf == null || string.IsNullOrWhiteSpace(resInf.NodeID) || string.IsNullOrWhiteSpace(resInf.ResultName)) { return; }
            lock (createJobLock)
            {
                if (!_currentCreateBackupJobs.ContainsKey(resInf.NodeID)) { _currentCreateBackupJobs.Add(resInf.NodeID, new HashSet<string>()); }
                _currentCreateBackupJobs[resInf.NodeID].Add(resInf.ResultName);
            }
        }

        /// <summary>
        /// Removes the result name and then drops the node's key once its set is empty, which keeps
        /// the per-node checks and counts below correct; an unknown node or name does nothing.
        /// </summary>
        private void RemoveCurrentRestoreJob(BaseResultRestoreInfo resInf)
        {
            if (_currentRestoreJobs == null || resInf == null || string.IsNullOrWhiteSpace(resInf.NodeID) || string.IsNullOrWhiteSpace(resInf.ResultName)) { return; }
            lock (restoreJobLock)
            {
                if (_currentRestoreJobs.ContainsKey(resInf.NodeID))
                {
                    _currentRestoreJobs[resInf.NodeID].Remove(resInf.ResultName);
                    if (_currentRestoreJobs[resInf.NodeID].Count == 0) { _currentRestoreJobs.Remove(resInf.NodeID); }
                }
            }
        }

        /// <summary>
        /// Create-job counterpart of RemoveCurrentRestoreJob, with the same empty-set cleanup.
        /// </summary>
        private void RemoveCurrentCreateBackupJob(BaseResultRestoreInfo resInf)
        {
            if (_currentCreateBackupJobs == null || resInf == null || string.IsNullOrWhiteSpace(resInf.NodeID) || string.IsNullOrWhiteSpace(resInf.ResultName)) { return; }
            lock (createJobLock)
            {
                if (_currentCreateBackupJobs.ContainsKey(resInf.NodeID))
                {
                    _currentCreateBackupJobs[resInf.NodeID].Remove(resInf.ResultName);
                    if (_currentCreateBackupJobs[resInf.NodeID].Count == 0) { _currentCreateBackupJobs.Remove(resInf.NodeID); }
                }
            }
        }

        /// <summary>
        /// Trims both arguments before the lookup, so " n1 " and "n1" find the same entry; blank
        /// input returns false.
        /// </summary>
        public bool IsRestoreJobRunning(string nodeID,string resultName)
        {
            if (_currentRestoreJobs == null || string.IsNullOrWhiteSpace(nodeID) || string.IsNullOrWhiteSpace(resultName)) { return false; }
            nodeID = nodeID.Trim();
            resultName = resultName.Trim();
            lock (restoreJobLock)
            {
                if (!_currentRestoreJobs.ContainsKey(nodeID)) { return false; }
                return _currentRestoreJobs[nodeID].Contains(resultName);
            }
        }

        /// <summary>
        /// Since empty sets are always removed, a present key already implies a count above zero;
        /// the null and count tests only repeat that rule.
        /// </summary>
        public bool IsRestoreJobRunningForNode(string nodeID)
        {
            if (_currentRestoreJobs == null || string.IsNullOrWhiteSpace(nodeID)) { return false; }
            nodeID = nodeID.Trim();
            lock (restoreJobLock)
            {
                if (!_currentRestoreJobs.ContainsKey(nodeID) || _currentRestoreJobs[nodeID] == null) { return false; }
                return _currentRestoreJobs[nodeID].Count > 0;
            }
        }

        /// <summary>
        /// Same lookup as IsRestoreJobRunning but against the create-job map and its lock.
        /// </summary>
        public bool IsCreateBackupJobRunning(string nodeID, string resultName)
        {
            if (_currentCreateBackupJobs == null || string.IsNullOrWhiteSpace(nodeID) || string.IsNullOrWhiteSpace(resultName))
            {
                return false;
            }
            nodeID = nodeID.Trim();
            resultName = resultName.Trim();
            lock (createJobLock)
            {
                if (!_currentCreateBackupJobs.ContainsKey(nodeID))
                {
                    return false;
                }
                return _currentCreateBackupJobs[nodeID].Contains(resultName);
            }
        }

        /// <summary>
        /// Returns 0 for a blank or unknown node, otherwise the size of that node's set read under
        /// restoreJobLock.
        /// </summary>
        public int GetCountCurrentRestoreJobsForNode(string nodeID)
        {
            if (string.IsNullOrWhiteSpace(nodeID))
            {
                return 0;
            }
            nodeID= nodeID.Trim();
            int numInFlight = 0;
            lock (restoreJobLock)
            {
                if (_currentRestoreJobs != null && _currentRestoreJobs.Count > 0 && _currentRestoreJobs.ContainsKey(nodeID) && _currentRestoreJobs[nodeID] != null)
                {
                    numInFlight += _currentRestoreJobs[nodeID].Count;
                }
                return numInFlight;
            }
        }

        /// <summary>
        /// Adds up the set sizes of all nodes; for example {"n1": {"a","b"}, "n2": {"c"}} gives 3.
        /// </summary>
        public int GetCountCurrentRestoreJobsTotal()
        {
            int numInFlight = 0;
            lock (restoreJobLock)
            {
                if (_currentRestoreJobs != null && _currentRestoreJobs.Count > 0)
                {
                    foreach (var set in _currentRestoreJobs.Values)
                    {
                        if (set != null)
                        {
                            numInFlight += set.Count;
                        }
                    }
                }
            }
            return numInFlight;
        }

        /// <summary>
        /// Create-job counterpart of GetCountCurrentRestoreJobsForNode.
        /// </summary>
        public int GetCountCurrentCreateBackupJobsForNode(string nodeID)
        {
            if (string.IsNullOrWhiteSpace(nodeID))
            {
                return 0;
            }
            nodeID = nodeID.Trim();
            int numInFlight = 0;
            lock (createJobLock)
            {
                if (_currentCreateBackupJobs != null && _currentCreateBackupJobs.Count > 0 && _currentCreateBackupJobs.ContainsKey(nodeID) && _currentCreateBackupJobs[nodeID] != null)
                {
                    numInFlight += _currentCreateBackupJobs[nodeID].Count;
                }
                return numInFlight;
            }
        }

        /// <summary>
        /// Create-job counterpart of GetCountCurrentRestoreJobsTotal, summed under createJobLock.
        /// </summary>
        public int GetCountCurrentCreateBackupJobsTotal()
        {
            int numInFlight = 0;
            lock (createJobLock)
            {
                if (_currentCreateBackupJobs != null && _currentCreateBackupJobs.Count > 0)
                {
                    foreach (var set in _currentCreateBackupJobs.Values)
                    {
                        if (set != null)
                        {
                            numInFlight += set.Count;
                        }
                    }
                }
            }
            return numInFlight;
        }

        /// <summary>
        /// The two totals are read one after the other under separate locks, so the sum is taken in
        /// two steps rather than as one snapshot.
        /// </summary>
        [XmlIgnore]
        public bool IsBusy { get { return GetCountCurrentCreateBackupJobsTotal() + GetCountCurrentRestoreJobsTotal() > 0; } }
        /// <summary>
        /// Running create jobs plus running restore jobs, for example 2 backups being written and 3
        /// results being restored give 5.
        /// </summary>
        [XmlIgnore]
        public int CurrentJobCount { get { return GetCountCurrentCreateBackupJobsTotal() + GetCountCurrentRestoreJobsTotal(); } }
        /// <summary>
        /// Exposes the counter without a lock; the value is the number of successful restores
        /// counted so far.
        /// </summary>
        [XmlIgnore]
        public int RestoreJobsDone { get { return _restoreJobsDone; } }

        /// <summary>
        /// Rebuilds a chart result from a zip holding one XML-serialized ChartDataObject, tries to
        /// reattach the chart layout the result had when it was backed up, and creates the result
        /// on appHandler's app. A null info, a blank result name or a blank backup file name
        /// returns before any job is marked.
        /// </summary>
        private void RestoreChartResult(Project proj, ChartResultRestoreInfo chartResInf, Tree.AppNodeHandler appHandler, bool isAsyncMode = false)
        {
            if (chartResInf == null)
                return;

            if (string.IsNullOrWhiteSpace(chartResInf.ResultName) || string.IsNullOrWhiteSpace(chartResInf.BackupFile))
                return;

            // Marked before the try so that the removal after the catch always pairs with it; the
            // missing-file branch removes the job itself because it returns early.
            AddCurrentRestoreJob(chartResInf);

            try
            {
                // UpdateAll runs once after the job is marked and again after it is removed, so it
                // sees both states.
                appHandler.UpdateAll();

                // Backup files are stored by bare name and resolved against the database's backup
                // location; if the file is missing the job ends with no count, no log line and no
                // second UpdateAll.
                string bakFilePath = Path.Combine(proj.Database.GetBackupLocation(), chartResInf.BackupFile.Trim());
                if (!File.Exists(bakFilePath))
                {
                    RemoveCurrentRestoreJob(chartResInf);
                    return;
                }

                ChartDataObject? chReDaObj = null;
                // IsStreamOwner makes disposing the ZipFile also close the file stream opened by
                // File.OpenRead.
                using (ZipFile zipFile = new ZipFile(File.OpenRead(bakFilePath)) { IsStreamOwner = true, UseZip64 = UseZip64.On })
                {
                    //read zip files by index is not Net5 ready (or NET 5 needs a different approach than the one that works with Net Framework 4.5.2 or 4.7.2)
                    //For Net5 ready use FindEntry (string:fileName,bool:caseSensitive) to find the entry you need first
                    if (zipFile.FindEntry("ChartDataObject", false) >= 0)
                    {
                        // The entry name has to match the one CreateChartResultBackupFile writes;
                        // this lookup found it case-insensitively.
                        ZipEntry? entry = zipFile.GetEntry("ChartDataObject");
                        if (entry != null)
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                // The entry is copied into memory and rewound to the start so that
                                // the StreamReader reads the whole XML text.
                                zipFile.GetInputStream(entry).CopyTo(ms);
                                ms.Seek(0, SeekOrigin.Begin);
                                chReDaObj = CloneFactory<ChartDataObject>.GetCloneFromXML((new StreamReader(ms)).ReadToEnd());
                                // The deserialized object is bound to the current project before
                                // it is used to create the result.
                                chReDaObj.Project = proj;
                            }
                        }
                    }
                    zipFile.Close();
                }

                // A backup without the expected entry leaves the object null, so no result is
                // created, although the job is still removed and UpdateAll still runs.
                if (chReDaObj != null)
                {
                    // Stays null when no matching layout is found, and CreateChartResult then
                    // receives null for the layout.
                    ChartLayoutDataObject? chLayoutDataObj = null;

                    // LayoutGlobalID is Guid.Empty when no signature held the result's layout at
                    // backup time, and in that case no search is made.
                    if (chartResInf.LayoutGlobalID != Guid.Empty
                        && appHandler.App.ParameterSignatures != null
                        && appHandler.App.ParameterSignatures.Count > 0)
                    {
                        //try to reuse the original ChartLayoutDataObject instance that lives inside
                        //the parameter signature so the restored result keeps the same layout
                        //identity as before the backup
                        foreach (BaseParameterSignature parSig in appHandler.App.ParameterSignatures)
                        {
                            if (parSig == null) continue;

                            // Layout signatures are searched through each of their assignments for
                            // a ChartLayoutDataObject whose GlobalID equals the one saved with the
                            // backup.
                            if (parSig is ChartLayoutParameterSignature chLayParSig && chLayParSig.IsAssigned
                                && chLayParSig.Assignments.Count > 0)
                            {
                                foreach (BaseAssignment assignment in chLayParSig.Assignments)
                                {
                                    if (assignment.AssignedValue is ChartLayoutDataObject chLayoutCandidate
                                        && chLayoutCandidate.GlobalID != Guid.Empty
                                        && chLayoutCandidate.GlobalID.Equals(chartResInf.LayoutGlobalID))
                                    {
                                        //verify that all series layouts found in the candidate actually belong to the
                                        //series layouts that were saved for the result
                                        bool allSeriesFound = true;
                                        // A candidate with no series layouts is rejected;
                                        // otherwise every series GlobalID it has must be among the
                                        // saved ones. With saved {A,B,C}, a candidate with {A,B}
                                        // is accepted and one with {A,D} is rejected at D.
                                        if (chLayoutCandidate.SeriesLayouts == null || chLayoutCandidate.SeriesLayouts.Count == 0)
                                        {
                                            allSeriesFound = false;
                                        }
                                        else
                                        {
                                            foreach (DataSeriesLayoutDataObject serLay in chLayoutCandidate.SeriesLayouts)
                                            {
                                                if (!chartResInf.SeriesLayoutGlobalIDs.Contains(serLay.GlobalID))
                                                {
                                                    allSeriesFound = false;
                                                    break;
                                                }
                                            }
                                        }

                                        if (allSeriesFound)
                                        {
                                            chLayoutDataObj = chLayoutCandidate;
                                            // This break leaves only the assignment loop.
                                            break;
                                        }
                                    }
                                }
                                // Keeps a layout signature from also being tested as a chart
                                // signature; the outer search goes on after a match, so a match in
                                // a later signature replaces this one.
                                continue;
                            }

                            // Chart signatures are compared through their own ChartLayout, and
                            // only when they have at least one assignment.
                            if (parSig is ChartParameterSignature chartParSig && chartParSig.IsAssigned
                                && chartParSig.Assignments.Count > 0
                                && chartParSig.ChartLayout != null
                                && chartParSig.ChartLayout.GlobalID != Guid.Empty
                                && chartParSig.ChartLayout.GlobalID.Equals(chartResInf.LayoutGlobalID))
                            {
                                // Same subset test as for layout signatures, applied to the
                                // signature's ChartLayout.
                                bool allSeriesFound = true;
                                if (chartParSig.ChartLayout.SeriesLayouts == null || chartParSig.ChartLayout.SeriesLayouts.Count == 0)
                                {
                                    allSeriesFound = false;
                                }
                                else
                                {
                                    foreach (DataSeriesLayoutDataObject serLay in chartParSig.ChartLayout.SeriesLayouts)
                                    {
                                        if (!chartResInf.SeriesLayoutGlobalIDs.Contains(serLay.GlobalID))
                                        {
                                            allSeriesFound = false;
                                            break;
                                        }
                                    }
                                }

                                if (allSeriesFound)
                                {
                                    chLayoutDataObj = chartParSig.ChartLayout;
                                    // This break ends the whole signature search, so the first
                                    // chart signature that matches wins.
                                    break;
                                }
                            }
                        }
                    }

                    // The result is created under the saved name and function name, with the found
                    // layout or null.
                    appHandler.App.CreateChartResult(chartResInf.ResultName, chReDaObj, chLayoutDataObj, chartResInf.FunctionName);

                    // Counted only after CreateChartResult returns without throwing.
                    _restoreJobsDone++;
                    _Logger?.Info($"RestoreChartResult - {appHandler.DisplayName} | {chartResInf.ResultName} | {chartResInf.FunctionName} | {chartResInf.BackupFile}");
                    // Async mode writes only the log line and skips the console message.
                    if (!isAsyncMode)
                        Console.WriteLine(ConsolePrintHelper.GetConsoleReadyMessageLine($"RestoreChartResult... {appHandler.DisplayName} | {chartResInf.ResultName}", true));
                }
            }
            catch (Exception)
            {
            }

            // Any exception from reading, deserializing or creating is caught and dropped before
            // this point, so the job is always unmarked and UpdateAll always runs, just as on the
            // normal path.
            RemoveCurrentRestoreJob(chartResInf);

            appHandler.UpdateAll();
        }

        /// <summary>
        /// Restores a table backup into the database under TableName and creates a table result for
        /// it on the node whose ID equals TableName. That ID is the referenced node, not
        /// appHandler's node, because RegisterShadowTable stores the reference's NodeID as
        /// TableName and its ItemID as ResultName.
        /// </summary>
        private void RestoreShadowTable(Project proj, ShadowTableRestoreInfo shdResInf, Tree.AppNodeHandler appHandler, bool isAsyncMode = false)
        {
            if (shdResInf == null)
                return;

            // ResultName is not checked here; if it is blank, AddCurrentRestoreJob ignores the
            // info and the restore runs without being tracked as a job.
            if (string.IsNullOrWhiteSpace(shdResInf.TableName) || string.IsNullOrWhiteSpace(shdResInf.BackupFile))
                return;

            AddCurrentRestoreJob(shdResInf);

            try
            {
                appHandler.UpdateAll();

                string bakFilePath = Path.Combine(proj.Database.GetBackupLocation(), shdResInf.BackupFile.Trim());
                if (!File.Exists(bakFilePath))
                {
                    RemoveCurrentRestoreJob(shdResInf);
                    return;
                }

                // Any table already using the name is dropped first, so the restored table takes
                // its place rather than standing next to it.
                if (proj.Database.TableExists(shdResInf.TableName))
                {
                    proj.Database.DropTable(shdResInf.TableName);
                }
                // Called with the trimmed backup file name before the table is restored from that
                // file.
                proj.RegisterProjectData(shdResInf.NodeID, shdResInf.BackupFile.Trim());

                // RestoreTable returns the table from the backup; it is renamed to TableName
                // before it is added to the database.
                DatabaseWrapper.Table shadowTable = proj.Database.RestoreTable(shdResInf.BackupFile.Trim());
                shadowTable.SetName(shdResInf.TableName);
                proj.Database.AddTable(shadowTable);

                // If no node has that ID the table is still restored, but no result is created and
                // nothing is counted.
                AppNodeHandler? srcAppHandler = appHandler.Project.GetAppNode(shdResInf.TableName);
                if (srcAppHandler != null)
                {
                    // The result wraps a reference to the restored table and passes no layout,
                    // function or source parameter.
                    srcAppHandler.App.CreateTableResult(shdResInf.ResultName, new TableReferenceDataObject(shdResInf.TableName), null, null, null);

                    _restoreJobsDone++;
                    _Logger?.Info($"RestoreShadowTable - {appHandler.DisplayName} | {shdResInf.ResultName} | {shdResInf.TableName} | {shdResInf.BackupFile}");
                    if (!isAsyncMode)
                        Console.WriteLine(ConsolePrintHelper.GetConsoleReadyMessageLine($"RestoreShadowTable... {appHandler.DisplayName} | {shdResInf.ResultName}", true));

                }
            }
            catch (Exception)
            {
            }

            RemoveCurrentRestoreJob(shdResInf);

            appHandler.UpdateAll();
        }

        /// <summary>
        /// Rebuilds a text result from a zip holding one XML-serialized FreezableTextDataObject; it
        /// follows the same job, guard and cleanup pattern as RestoreChartResult, with no layout
        /// search.
        /// </summary>
        private void RestoreTextResult(Project proj, TextResultRestoreInfo txtResInf, Tree.AppNodeHandler appHandler, bool isAsyncMode = false)
        {
            if (txtResInf == null)
                return;

            if (string.IsNullOrWhiteSpace(txtResInf.ResultName) || string.IsNullOrWhiteSpace(txtResInf.BackupFile))
                return;

            AddCurrentRestoreJob(txtResInf);

            try
            {
                appHandler.UpdateAll();

                string bakFilePath = Path.Combine(proj.Database.GetBackupLocation(), txtResInf.BackupFile.Trim());
                if (!File.Exists(bakFilePath))
                {
                    RemoveCurrentRestoreJob(txtResInf);
                    return;
                }

                FreezableTextDataObject? txtDataObj = null;
                using (ZipFile zipFile = new ZipFile(File.OpenRead(bakFilePath)) { IsStreamOwner = true, UseZip64 = UseZip64.On })
                {
                    //read zip files by index is not Net5 ready (or NET 5 needs a different approach than the one that works with Net Framework 4.5.2 or 4.7.2)
                    //For Net5 ready use FindEntry (string:fileName,bool:caseSensitive) to find the entry you need first
                    if (zipFile.FindEntry("FreezableTextDataObject", true) >= 0)
                    {
                        // Unlike the chart restore, the entry was found with a case-sensitive
                        // match, so the name must be exactly "FreezableTextDataObject" as written
                        // by CreateTextResultBackupFile.
                        ZipEntry? entry = zipFile.GetEntry("FreezableTextDataObject");
                        if (entry != null)
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                zipFile.GetInputStream(entry).CopyTo(ms);
                                ms.Seek(0, SeekOrigin.Begin);
                                txtDataObj = CloneFactory<FreezableTextDataObject>.GetCloneFromXML((new StreamReader(ms)).ReadToEnd());
                            }
                        }
                    }
                    zipFile.Close();
                }

                if (txtDataObj != null)
                {
                    // The text object is added as a plain result under the saved name, with null
                    // as the third argument.
                    appHandler.App.CreateResult(txtResInf.ResultName, txtDataObj, null);

                    _restoreJobsDone++;
                    _Logger?.Info($"RestoreTextResult - {appHandler.DisplayName} | {txtResInf.ResultName} | {txtResInf.BackupFile}");
                    if (!isAsyncMode)
                        Console.WriteLine(ConsolePrintHelper.GetConsoleReadyMessageLine($"RestoreTextResult... {appHandler.DisplayName} | {txtResInf.ResultName}", true));
                }
            }
            catch (Exception)
            {
            }

            RemoveCurrentRestoreJob(txtResInf);

            appHandler.UpdateAll();
        }

        /// <summary>
        /// Restores the backed-up table into the database under TableName, looks for the table
        /// layout the result had, and creates a table result on appHandler's app. Unlike the other
        /// restores, it also runs PostExecute and notifies totals upward at the end, whether or not
        /// the restore succeeded.
        /// </summary>
        private void RestoreTableResult(Project proj, TableResultRestoreInfo tabResInf, Tree.AppNodeHandler appHandler, bool isAsyncMode = false)
        {
            if (tabResInf == null)
                return;

            // TableName is required here as well, because the restored table is renamed to it.
            if(string.IsNullOrWhiteSpace(tabResInf.ResultName) || string.IsNullOrWhiteSpace(tabResInf.TableName) || string.IsNullOrWhiteSpace(tabResInf.BackupFile))
                return;


            AddCurrentRestoreJob(tabResInf);

            try
            {
                appHandler.UpdateAll();

                string bakFilePath = Path.Combine(proj.Database.GetBackupLocation(), tabResInf.BackupFile.Trim());
                if (!File.Exists(bakFilePath))
                {
                    RemoveCurrentRestoreJob(tabResInf);
                    return;
                }
                // Any existing table of that name is dropped so the restored table can be added
                // under the same name.
                if (proj.Database.TableExists(tabResInf.TableName))
                {
                    proj.Database.DropTable(tabResInf.TableName);
                }

                proj.RegisterProjectData(tabResInf.NodeID, tabResInf.BackupFile.Trim());
                // The table read from the backup is renamed to TableName before AddTable, so the
                // result's table reference can find it.
                DatabaseWrapper.Table restoredTable = proj.Database.RestoreTable(tabResInf.BackupFile.Trim());
                restoredTable.SetName(tabResInf.TableName);
                proj.Database.AddTable(restoredTable);

                //try to reuse the original TableLayoutDataObject instance that lives inside
                //the parameter signature so the restored result keeps the same layout
                //identity as before the backup
                TableLayoutDataObject? tabLayoutDataObj = null;
                // Only TableLayoutParameterSignatures are searched, and the first assigned layout
                // whose GlobalID matches is used, with no series check.
                if (tabResInf.LayoutGlobalID != Guid.Empty
                    && appHandler.App.ParameterSignatures != null
                    && appHandler.App.ParameterSignatures.Count > 0)
                {
                    foreach (BaseParameterSignature parSig in appHandler.App.ParameterSignatures)
                    {
                        if (parSig == null) continue;
                        if (parSig is TableLayoutParameterSignature tabLayParSig && tabLayParSig.IsAssigned)
                        {
                            TableLayoutDataObject? tabLayoutCandidate = tabLayParSig.GetAssignedDataObject() as TableLayoutDataObject;
                            if (tabLayoutCandidate != null
                                && tabLayoutCandidate.GlobalID != Guid.Empty
                                && tabLayoutCandidate.GlobalID.Equals(tabResInf.LayoutGlobalID))
                            {
                                tabLayoutDataObj = tabLayoutCandidate;
                                break;
                            }
                        }
                    }

                }

                // No null check guards this call, so the restore counts as done whenever
                // CreateTableResult returns without throwing.
                appHandler.App.CreateTableResult(tabResInf.ResultName, new TableReferenceDataObject(tabResInf.TableName), tabLayoutDataObj, tabResInf.FunctionName, tabResInf.SourceParameter);

                _restoreJobsDone++;
                _Logger?.Info($"RestoreTableResult - {appHandler.DisplayName} | {tabResInf.ResultName} | {tabResInf.TableName} | {tabResInf.BackupFile}");
                if (!isAsyncMode)
                    Console.WriteLine(ConsolePrintHelper.GetConsoleReadyMessageLine($"RestoreTableResult... {appHandler.DisplayName} | {tabResInf.ResultName}", true));
            }
            catch (Exception)
            {
            }

            // Reached after success, after a caught exception, but not after the missing-file
            // return.
            RemoveCurrentRestoreJob(tabResInf);

            // These three calls run even when the restore failed inside the try.
            appHandler.App.PostExecute(true);
            appHandler.UpdateAll();
            appHandler.NotifyTotalsChangedUpwards();
        }
        #endregion private methods

        #region public methods
        /// <summary>
        /// Restores a node's results one after another on the calling thread, with shadow tables
        /// first so the tables they restore exist before the other results are created. Example:
        /// Table (Index 2), Chart (Index 0), Shadow and Text (Index 0) run as Shadow, then Chart
        /// and Text in set order, then Table.
        /// </summary>
        public void RestoreResults(Project proj, HashSet<BaseResultRestoreInfo> resInfos, Tree.AppNodeHandler appHandler, bool isAsyncMode = false)
        {
            // A null or empty set does nothing.
            if (resInfos == null || resInfos.Count == 0)
                return;

            //we have to restore the shadow tables first, so we can restore the other results just after that, ordered by their index
            SortedDictionary<int, HashSet<BaseResultRestoreInfo>> dictCollection = new SortedDictionary<int, HashSet<BaseResultRestoreInfo>>();
            // Shadow infos are kept apart and never enter the index grouping.
            HashSet<ShadowTableRestoreInfo> shadowTableCollection = new HashSet<ShadowTableRestoreInfo>();

            foreach (BaseResultRestoreInfo resInf in resInfos)
            {
                if (resInf is ShadowTableRestoreInfo shdInf)
                {
                    shadowTableCollection.Add(shdInf);
                    continue; // skip the rest of this iteration and go to the next item to process
                }

                // Infos sharing an Index go into one set, so their order among themselves is the
                // set's enumeration order.
                if (!dictCollection.ContainsKey(resInf.Index))
                {
                    dictCollection.Add(resInf.Index, new HashSet<BaseResultRestoreInfo>());
                }

                dictCollection[resInf.Index].Add(resInf);
            }

            // Shadow tables are restored in set order; their Index plays no part.
            if (shadowTableCollection.Count > 0)
            {
                foreach (ShadowTableRestoreInfo shdInf in shadowTableCollection)
                {
                    RestoreShadowTable(proj, shdInf, appHandler, isAsyncMode);
                }
            }

            // SortedDictionary enumerates its keys in ascending order, which is what gives the
            // Index-based order.
            if (dictCollection.Count > 0)
            {
                foreach (int resIndex in dictCollection.Keys)
                {
                    // Infos of any type other than table, chart or text match no branch and are
                    // skipped.
                    foreach (BaseResultRestoreInfo resInf in dictCollection[resIndex])
                    {
                        //table restore job
                        if (resInf is TableResultRestoreInfo tabResInf)
                        {
                            RestoreTableResult(proj, tabResInf, appHandler, isAsyncMode);
                        }
                        //chart restore job
                        else if (resInf is ChartResultRestoreInfo chartResInf)
                        {
                            RestoreChartResult(proj, chartResInf, appHandler, isAsyncMode);
                        }
                        //text restore job
                        else if (resInf is TextResultRestoreInfo txtResInf)
                        {
                            RestoreTextResult(proj, txtResInf, appHandler, isAsyncMode);
                        }
                    }
                }
            }
        }
       /// <summary>
       /// Runs the same sequential restore on a thread-pool thread with isAsyncMode set, which
       /// turns off console output; the returned task completes once every result has been handled.
       /// </summary>
       public async Task RestoreResultsAsync(Project proj, HashSet<BaseResultRestoreInfo> resInfos, Tree.AppNodeHandler appHandler)
       {
            await Task.Run(() =>
            {
                RestoreResults(proj, resInfos, appHandler, true);
            });
       }
        /// <summary>
        /// Starts a background task for a table, chart or text result and returns at once without
        /// waiting, and any other result type is ignored. The job only shows up in IsBusy and the
        /// counts once the task reaches AddCurrentCreateBackupJob, so right after this returns they
        /// can still read zero.
        /// </summary>
        public void CreateResultBackupFile(Project proj, BaseResult res, string nodeID, Tree.AppNodeHandler appHandler, int index)
        {
            if (res is TableReferenceResult tabRes)
            {
                Task.Factory.StartNew(() => CreateTableResultBackupFileAsync(proj, tabRes, nodeID, appHandler,index));
            }
            else if (res is ChartResult chartRes)
            {
                Task.Factory.StartNew(() => CreateChartResultBackupFileAsync(proj, chartRes, nodeID, appHandler, index));
            }
            else if (res is TextResult txtRes && txtRes.DataObject is FreezableTextDataObject)
            {
                Task.Factory.StartNew(() => CreateTextResultBackupFileAsync(proj, txtRes, nodeID, appHandler, index));
            }

        }
        /// <summary>
        /// Starts one background task per reference and returns without waiting; each foreach
        /// iteration captures its own propRef.
        /// </summary>
        public void CreateShadowBackupFiles(Project proj, HashSet<PropertyReference> propRefs, string nodeID, Tree.AppNodeHandler appHandler)
        {
            if (propRefs == null || propRefs.Count == 0)
                return;

            foreach (PropertyReference propRef in propRefs)
            {
                Task.Factory.StartNew(() => CreateShadowBackupFileAsync(proj, propRef, nodeID, appHandler));
            }
        }

        /// <summary>
        /// Before the first await, scans the app's parameter signatures for the chart's layout and
        /// records its GlobalID, the GlobalIDs of its series layouts and, from chart signatures,
        /// the references of assigned ChartDataObjects; these are stored with the restore info for
        /// RestoreChartResult and GetRequiredShadowBackupRefs. It then registers the info, writes
        /// the zip on the thread pool and records any failure.
        /// </summary>
        private async Task CreateChartResultBackupFileAsync(Project proj, ChartResult chartRes, string nodeID, Tree.AppNodeHandler appHandler, int index)
        {
            //identify if the chart result is linked to a charting signature that already owns a ChartLayoutDataObject.
            //in that case we keep the global IDs so the restoration can try to bind the result to the SAME layout instance
            //that lives inside the parameter signature
            Guid layoutGlobID = Guid.Empty;
            HashSet<Guid> seriesGlobIDs = new HashSet<Guid>();
            HashSet<PropertyReference> requiredRefs = new HashSet<PropertyReference>();
            // With no layout, a layout GlobalID of Guid.Empty or no signatures, the IDs stay empty
            // and the restore later makes no layout search.
            if (chartRes != null && chartRes.Layout != null && chartRes.Layout.GlobalID != Guid.Empty
                && appHandler.App.ParameterSignatures != null
                && appHandler.App.ParameterSignatures.Count > 0)
            {
                foreach (BaseParameterSignature parSig in appHandler.App.ParameterSignatures)
                {
                    if (parSig == null) continue;

                    if (parSig is ChartLayoutParameterSignature chLayParSig && chLayParSig.IsAssigned
                        && chLayParSig.Assignments.Count > 0)
                    {
                        foreach (BaseAssignment assignment in chLayParSig.Assignments)
                        {
                            if (assignment.AssignedValue is ChartLayoutDataObject chLayoutCandidate
                                && chLayoutCandidate.GlobalID != Guid.Empty
                                && chLayoutCandidate.GlobalID.Equals(chartRes.Layout.GlobalID))
                            {
                                // The search goes on after this match, so a later matching
                                // signature can overwrite layoutGlobID and add more IDs to the
                                // same series set.
                                layoutGlobID = chLayoutCandidate.GlobalID;
                                foreach (DataSeriesLayoutDataObject serLay in chLayoutCandidate.SeriesLayouts)
                                {
                                    seriesGlobIDs.Add(serLay.GlobalID);
                                }
                                break;
                            }
                        }
                        continue;
                    }

                    if (parSig is ChartParameterSignature chartParSig && chartParSig.IsAssigned
                        && chartParSig.Assignments.Count > 0
                        && chartParSig.ChartLayout != null
                        && chartParSig.ChartLayout.GlobalID != Guid.Empty
                        && chartParSig.ChartLayout.GlobalID.Equals(chartRes.Layout.GlobalID))
                    {
                        layoutGlobID = chartParSig.ChartLayout.GlobalID;
                        foreach (DataSeriesLayoutDataObject serLay in chartParSig.ChartLayout.SeriesLayouts)
                        {
                            seriesGlobIDs.Add(serLay.GlobalID);
                        }
                        // Only chart signatures supply required references, and only the non-null
                        // ones from ChartDataObject assignments.
                        foreach (BaseAssignment assignment in chartParSig.Assignments)
                        {
                            if (assignment.AssignedValue is ChartDataObject chartDataObj
                                && chartDataObj.Reference != null && !chartDataObj.Reference.IsNullReference)
                            {
                                requiredRefs.Add(chartDataObj.Reference);
                            }
                        }
                        break;
                    }
                }
            }

            await Task.Run(() =>
            {
                // An empty name, caused by a blank nodeID or a null result, ends the task before
                // any registration or job marking.
                string bakFile = GetChartBackupFileName(chartRes, nodeID);
                if (string.IsNullOrEmpty(bakFile))
                {
                    return;
                }
                //must be made before actual backup creation, otherwise address might not exist!!!
                ChartResultRestoreInfo? resInf = RegisterChartResult(nodeID, chartRes.Name, bakFile, layoutGlobID, seriesGlobIDs, requiredRefs, index, chartRes.FunctionName);
                // A null info from a failed registration is ignored, so the file is still written
                // but not tracked as a job.
                AddCurrentCreateBackupJob(resInf);
                try
                {
                    CreateChartResultBackupFile(proj, chartRes, nodeID, appHandler, bakFile);
                }
                catch (Exception ex)
                {
                    // Write failures are recorded rather than rethrown, because nothing awaits
                    // this task.
                    AddJobException($"CreateChartResultBackupFileAsync(): {bakFile}", bakFile, ex);
                }
                // Always reached after the try/catch, so the create job never stays marked.
                RemoveCurrentCreateBackupJob(resInf);
            });

        }

        /// <summary>
        /// Registers the shadow-table info, then writes the table backup, with the same ordering,
        /// job tracking and exception recording as the chart task.
        /// </summary>
        private async Task CreateShadowBackupFileAsync(Project proj, PropertyReference propRef, string nodeID, Tree.AppNodeHandler appHandler)
        {
            await Task.Run(() =>
            {
                // The name depends only on the reference, so every node that backs up the same
                // reference shares and overwrites one file.
                string bakFile = GetShadowBackupFileName(propRef);
                if (string.IsNullOrEmpty(bakFile))
                {
                    return;
                }
                //must be made before actual backup creation, otherwise address might not exist!!!
                ShadowTableRestoreInfo? resInf = RegisterShadowTable(nodeID, propRef, bakFile);
                AddCurrentCreateBackupJob(resInf);
                try
                {
                    CreateShadowBackupFile(proj, propRef, appHandler, bakFile);
                }
                catch (Exception ex)
                {
                    AddJobException($"CreateShadowBackupFileAsync(): {bakFile}", bakFile, ex);
                }
                RemoveCurrentCreateBackupJob(resInf);
            });

        }

        /// <summary>
        /// Same pattern as the chart task, with no signature scan; the text info is registered
        /// without an index.
        /// </summary>
        private async Task CreateTextResultBackupFileAsync(Project proj, TextResult txtRes, string nodeID, Tree.AppNodeHandler appHandler, int index)
        {
            await Task.Run(() =>
            {
                string bakFile = GetTextBackupFileName(txtRes,nodeID);
                if (string.IsNullOrEmpty(bakFile))
                {
                    return;
                }
                //must be made before actual backup creation, otherwise address might not exist!!!
                TextResultRestoreInfo resInf = RegisterTextResult(nodeID, txtRes.Name, bakFile);
                AddCurrentCreateBackupJob(resInf);
                try
                {
                    // The data object is serialized as FreezableTextDataObject, which
                    // CreateResultBackupFile checked before starting this task.
                    CreateTextResultBackupFile(proj, txtRes, nodeID, appHandler, bakFile);
                }
                catch(Exception ex)
                {
                    AddJobException($"CreateTextResultBackupFileAsync(): {bakFile}", bakFile, ex);
                }
                RemoveCurrentCreateBackupJob(resInf);
            });

        }
        

        /// <summary>
        /// Looks for the TableLayoutParameterSignature whose assigned layout has the result
        /// layout's GlobalID and keeps that ID, then registers the info and writes the table backup
        /// on the thread pool with the same job tracking and exception recording.
        /// </summary>
        private async Task CreateTableResultBackupFileAsync(Project proj, TableReferenceResult tabRes, string nodeID, Tree.AppNodeHandler appHandler, int index)
        {
            //identify if the result is linked to a TableLayoutParameterSignature that already owns a TableLayoutDataObject.
            //in that case we keep the global ID so the restoration can try to bind the result to the SAME layout instance
            //that lives inside the parameter signature
            Guid layoutGlobID = Guid.Empty;
            if (tabRes != null && tabRes.Layout != null && tabRes.Layout.GlobalID != Guid.Empty
                && appHandler.App.ParameterSignatures != null
                && appHandler.App.ParameterSignatures.Count > 0)
            {
                foreach (BaseParameterSignature parSig in appHandler.App.ParameterSignatures)
                {
                    if (parSig == null) continue;
                    if (parSig is TableLayoutParameterSignature tabLayParSig && tabLayParSig.IsAssigned)
                    {
                        TableLayoutDataObject? tabLayoutCandidate = tabLayParSig.GetAssignedDataObject() as TableLayoutDataObject;
                        if (tabLayoutCandidate != null
                            && tabLayoutCandidate.GlobalID != Guid.Empty
                            && tabLayoutCandidate.GlobalID.Equals(tabRes.Layout.GlobalID))
                        {
                            // The first match ends the scan, so at most one layout ID is recorded.
                            layoutGlobID = tabLayoutCandidate.GlobalID;
                            break;
                        }
                    }
                }
            }

            await Task.Run(() =>
            {
                string bakFile = GetTableBackupFileName(tabRes,nodeID);
                if(string.IsNullOrEmpty(bakFile))
                {
                    return;
                }
                //must be made before actual backup creation, otherwise address might not exist!!!
                TableResultRestoreInfo resInf = RegisterTableResult(nodeID, tabRes.Name, tabRes.TableName, bakFile, layoutGlobID, index, tabRes.FunctionName, tabRes.SourceParameter);
                AddCurrentCreateBackupJob(resInf);
                try
                {
                    CreateTableResultBackupFile(proj, tabRes, nodeID, appHandler, bakFile);
                }
                catch (Exception ex)
                {
                    AddJobException($"CreateTableResultBackupFileAsync(): {bakFile}", bakFile, ex);
                }
                RemoveCurrentCreateBackupJob(resInf);
            });
        }
        /// <summary>
        /// include node ID to make backups of results with same name from different nodes within same project not overwriting each others backup files
        /// </summary>
        private string GetTableBackupFileName(TableReferenceResult tabRes, string nodeID)
        {
            // An empty return tells the calling task to stop before registering anything.
            if (string.IsNullOrWhiteSpace(nodeID))
            {
                return String.Empty;
            }
            if (tabRes == null)
            {
                return string.Empty;
            }

            // The name is the MD5 string of "nodeID|resultName" plus ".oabk", for example of
            // "n1|Sales"; neither part is trimmed, so surrounding whitespace changes the hash.
            return $"{StringHelper.GetMD5HashString($"{nodeID}|{tabRes.Name}")}.oabk";
        }

        /// <summary>
        /// The name is built from the reference's NodeID and ItemID, both trimmed, with ".shd.oabk"
        /// added; the owning node plays no part in it.
        /// </summary>
        private string GetShadowBackupFileName(PropertyReference propRef)
        {
            if (propRef == null || propRef.IsNullReference)
            {
                return string.Empty;
            }
            return $"{StringHelper.GetMD5HashString($"{propRef.NodeID.Trim()}|{propRef.ItemID.Trim()}")}.shd.oabk";
        }
        /// <summary>
        /// Same hash input as for tables, but the ".cht.oabk" suffix keeps a chart and a table with
        /// the same node and name in separate files.
        /// </summary>
        private string GetChartBackupFileName(ChartResult chartRes, string nodeID)
        {
            if (string.IsNullOrWhiteSpace(nodeID))
            {
                return string.Empty;
            }
            if (chartRes == null)
            {
                return string.Empty;
            }

            return $"{StringHelper.GetMD5HashString($"{nodeID}|{chartRes.Name}")}.cht.oabk";
        }
        /// <summary>
        /// Same hash input as for tables and charts, set apart by the ".txt.oabk" suffix.
        /// </summary>
        private string GetTextBackupFileName(TextResult txtRes, string nodeID)
        {
            if (string.IsNullOrWhiteSpace(nodeID))
            {
                return string.Empty;
            }
            if (txtRes == null)
            {
                return string.Empty;
            }

            return $"{StringHelper.GetMD5HashString($"{nodeID}|{txtRes.Name}")}.txt.oabk";
        }


        /// <summary>
        /// Backs up the table named by the reference's NodeID by cloning it under a fresh GUID
        /// name, backing up the clone, dropping the clone and moving the temporary backup file to
        /// the final name. Returns the full path, or an empty string for a null reference or when
        /// the moved file is missing.
        /// </summary>
        private string CreateShadowBackupFile(Project proj, PropertyReference propRef, Tree.AppNodeHandler appHandler, string shadowBakFileName)
        {
            if (propRef != null && !propRef.IsNullReference)
            {
                DatabaseWrapper.Table realTable = proj.Database.GetTable(propRef.NodeID);
                // Only the clone is backed up and dropped, so the source table stays in the
                // database untouched.
                DatabaseWrapper.Table shadowTable = realTable.Clone(Guid.NewGuid().ToString());
                string shdBakFileNameTmp= proj.Database.BackupTable(shadowTable.GetName());
                proj.Database.DropTable(shadowTable);

                string shdBakPathTmp = Path.Combine(proj.Database.GetBackupLocation(), shdBakFileNameTmp);
                string shdBakPath = Path.Combine(proj.Database.GetBackupLocation(), shadowBakFileName);
                // Called with the final file name right before any existing file under that name
                // is overwritten.
                proj.SecureClaimedBackupFileBeforeWrite(shadowBakFileName);
                // The overwrite flag replaces an existing backup of the same name instead of
                // throwing.
                File.Move(shdBakPathTmp, shdBakPath, true);
                if (File.Exists(shdBakPath))
                    return shdBakPath;
            }
            return string.Empty;
        }
        /// <summary>
        /// Serializes the chart's data object to XML and writes it as the single entry
        /// "ChartDataObject" of a new zip; returns the full path when the file exists afterwards,
        /// otherwise an empty string.
        /// </summary>
        private string CreateChartResultBackupFile(Project proj, ChartResult chartRes, string nodeID, Tree.AppNodeHandler appHandler, string chartDataBakFileName)
        {
            // File.Create replaces any existing file, so a new backup of the same result
            // overwrites the old one.
            string chartDataBakPath = Path.Combine(proj.Database.GetBackupLocation(), chartDataBakFileName);
            proj.SecureClaimedBackupFileBeforeWrite(chartDataBakFileName);

            // The data object is passed as ChartDataObject, which is the type RestoreChartResult
            // deserializes.
            string chartDataObjXML = CloneFactory<ChartDataObject>.GetXML(chartRes.DataObject as ChartDataObject);
            MemoryStream chartDataObjXMLStream = new MemoryStream(System.Text.Encoding.Default.GetBytes(chartDataObjXML));

            //pack to zip file
            using (ZipOutputStream zipOS = new ZipOutputStream(File.Create(chartDataBakPath)) { IsStreamOwner = true, UseZip64 = UseZip64.On })
            {
                // Compression level 5 on SharpZipLib's 0 to 9 scale.
                zipOS.SetLevel(5);
                // The zip comment carries the node ID and result name; the restore code does not
                // read it.
                zipOS.SetComment("openAnalyzerX ChartResult backup file: " + nodeID + "|" + chartRes.Name);

                // This entry name is what RestoreChartResult looks for.
                ZipEntry entry = new ZipEntry("ChartDataObject");
                zipOS.PutNextEntry(entry);
                // Copies the whole XML stream into the entry using a 4096-byte buffer.
                StreamUtils.Copy(chartDataObjXMLStream, zipOS, new byte[4096]);
                zipOS.CloseEntry();

                // Finish writes the zip's central directory; because IsStreamOwner is set, Close
                // also closes the file.
                zipOS.Finish();
                zipOS.Close();
            }

            if (File.Exists(chartDataBakPath))
                return chartDataBakPath;
            else
                return String.Empty;
        }

        /// <summary>
        /// Text counterpart of CreateChartResultBackupFile, writing the single entry
        /// "FreezableTextDataObject".
        /// </summary>
        private string CreateTextResultBackupFile(Project proj, TextResult txtRes, string nodeID, Tree.AppNodeHandler appHandler, string txtDataBakFileName)
        {
            string txtDataBakPath = Path.Combine(proj.Database.GetBackupLocation(), txtDataBakFileName);
            proj.SecureClaimedBackupFileBeforeWrite(txtDataBakFileName);

            string txtDataObjXML = CloneFactory<FreezableTextDataObject>.GetXML(txtRes.DataObject as FreezableTextDataObject);
            MemoryStream txtDataObjXMLStream = new MemoryStream(System.Text.Encoding.Default.GetBytes(txtDataObjXML));

            //pack to zip file
            using (ZipOutputStream zipOS = new ZipOutputStream(File.Create(txtDataBakPath)) { IsStreamOwner = true, UseZip64 = UseZip64.On })
            {
                zipOS.SetLevel(5);
                // The comment carries the node ID and result name for anyone opening the zip; the
                // restore does not read it.
                zipOS.SetComment("openAnalyzerX TextResult backup file: " + nodeID + "|" + txtRes.Name);

                // RestoreTextResult finds this entry with a case-sensitive lookup, so the spelling
                // here must stay as it is.
                ZipEntry entry = new ZipEntry("FreezableTextDataObject");
                zipOS.PutNextEntry(entry);
                StreamUtils.Copy(txtDataObjXMLStream, zipOS, new byte[4096]);
                zipOS.CloseEntry();

                zipOS.Finish();
                zipOS.Close();
            }

            if (File.Exists(txtDataBakPath))
                return txtDataBakPath; //backup created
            else
                return String.Empty; //backup file not created
        }

        /// <summary>
        /// Same clone, back-up, drop and move sequence as CreateShadowBackupFile, but the source
        /// table is the result's TableName and there is no null guard.
        /// </summary>
        private string CreateTableResultBackupFile(Project proj, TableReferenceResult tabRes, string nodeID, Tree.AppNodeHandler appHandler, string tableBakFileName)
        {
            DatabaseWrapper.Table realTable = proj.Database.GetTable(tabRes.TableName);
            DatabaseWrapper.Table shadowTable = realTable.Clone(Guid.NewGuid().ToString());
            string tmpBakFileName = proj.Database.BackupTable(shadowTable.GetName());
            proj.Database.DropTable(shadowTable);

            string tmpBakFile = Path.Combine(proj.Database.GetBackupLocation(), tmpBakFileName);
            string bakFile = Path.Combine(proj.Database.GetBackupLocation(), tableBakFileName);

            // The final name is claimed right before the temporary file is moved over any existing
            // backup.
            proj.SecureClaimedBackupFileBeforeWrite(tableBakFileName);
            File.Move(tmpBakFile, bakFile, true);
            if (File.Exists(bakFile))
                return bakFile; //backup created
            else
                return String.Empty; //backup file not created

        }

        #region registration
        /// <summary>
        /// Trims the arguments, creates the node's set if needed and adds a new text info unless
        /// the set already holds one that compares equal. Returns the new instance either way, or
        /// null when any argument is blank; the returned instance is then used to track the create
        /// job.
        /// </summary>
        private TextResultRestoreInfo? RegisterTextResult(string nodeId, string resultName, string bakFile)
        {
            TextResultRestoreInfo? resInf = null;
            if (!string.IsNullOrWhiteSpace(nodeId) && !string.IsNullOrWhiteSpace(resultName) && !string.IsNullOrWhiteSpace(bakFile))
            {
                lock (dictLock)
                {
                    nodeId = nodeId.Trim();
                    resultName = resultName.Trim();
                    bakFile = bakFile.Trim();

                    //add node dictionary if not existant
                    if (!RestoreInfoDict.ContainsKey(nodeId))
                    {
                        RestoreInfoDict.Add(nodeId, new HashSet<BaseResultRestoreInfo>());
                    }
                    //add result to node dictionary if not existant
                    TextResultRestoreInfo currResInfo = new TextResultRestoreInfo(bakFile, nodeId, resultName);
                    if (!RestoreInfoDict[nodeId].Contains(currResInfo))
                    {
                        RestoreInfoDict[nodeId].Add(currResInfo);
                    }
                    resInf = currResInfo;

                }
            }
            return resInf;
        }
        /// <summary>
        /// Same steps as RegisterTextResult, but also sets index, layout ID, series IDs, required
        /// references and function name on the new info. If the set already holds an equal info,
        /// that stored entry keeps its old values and only the returned instance carries the new
        /// ones.
        /// </summary>
        private ChartResultRestoreInfo? RegisterChartResult(string nodeId, string resultName, string bakFile, Guid layoutGlobID, HashSet<Guid> seriesGlobIDs, HashSet<PropertyReference> requiredRefs, int index, string funcName = null)
        {
            ChartResultRestoreInfo? resInf = null;
            if (!string.IsNullOrWhiteSpace(nodeId) && !string.IsNullOrWhiteSpace(resultName) && !string.IsNullOrWhiteSpace(bakFile))
            {
                lock (dictLock)
                {
                    nodeId = nodeId.Trim();
                    resultName = resultName.Trim();
                    bakFile = bakFile.Trim();

                    //add node dictionary if not existant
                    if (!RestoreInfoDict.ContainsKey(nodeId))
                    {
                        RestoreInfoDict.Add(nodeId, new HashSet<BaseResultRestoreInfo>());
                    }
                    //add result to node dictionary if not existant
                    ChartResultRestoreInfo currResInfo = new ChartResultRestoreInfo(bakFile, nodeId, resultName);
                    currResInfo.Index = index;
                    currResInfo.LayoutGlobalID = layoutGlobID;
                    currResInfo.SeriesLayoutGlobalIDs = seriesGlobIDs;
                    currResInfo.RequiredReferences = requiredRefs;
                    currResInfo.FunctionName = funcName;
                    if (!RestoreInfoDict[nodeId].Contains(currResInfo))
                    {
                        RestoreInfoDict[nodeId].Add(currResInfo);
                    }
                    resInf = currResInfo;

                }
            }
            return resInf;
        }

        /// <summary>
        /// Stores a shadow info under the owning nodeId, taking the table name from the reference's
        /// NodeID and the result name from its ItemID, so RestoreShadowTable later creates the
        /// result on the referenced node. Returns null when the reference or any name is null or
        /// blank.
        /// </summary>
        private ShadowTableRestoreInfo RegisterShadowTable(string nodeId, PropertyReference propRef, string bakFile)
        {
            ShadowTableRestoreInfo resInf = null;
            if (propRef != null && !propRef.IsNullReference && !string.IsNullOrWhiteSpace(propRef.NodeID) && !string.IsNullOrWhiteSpace(propRef.ItemID) && !string.IsNullOrWhiteSpace(nodeId) && !string.IsNullOrWhiteSpace(bakFile))
            {
                lock (dictLock)
                {
                    nodeId = nodeId.Trim();
                    string resultName = propRef.ItemID.Trim();
                    string tableName = propRef.NodeID.Trim();
                    bakFile = bakFile.Trim();

                    //add node dictionary if not existant
                    if (!RestoreInfoDict.ContainsKey(nodeId))
                    {
                        RestoreInfoDict.Add(nodeId, new HashSet<BaseResultRestoreInfo>());
                    }
                    //add result to node dictionary if not existant
                    ShadowTableRestoreInfo currResInfo = new ShadowTableRestoreInfo(tableName, bakFile, nodeId, resultName);
                    if (!RestoreInfoDict[nodeId].Contains(currResInfo))
                    {
                        RestoreInfoDict[nodeId].Add(currResInfo);
                    }
                    resInf = currResInfo;

                }
            }
            return resInf;
        }

        /// <summary>
        /// Table counterpart of RegisterChartResult; the table name must be non-blank as well. If
        /// an equal info is already stored, it keeps its older index, layout ID, function name and
        /// source parameter.
        /// </summary>
        private TableResultRestoreInfo RegisterTableResult(string nodeId, string resultName, string tableName, string bakFile, Guid layoutGlobID, int index, string funcName = null, string srcParName = null)
        {
            TableResultRestoreInfo resInf = null;
            if (!string.IsNullOrWhiteSpace(nodeId) && !string.IsNullOrWhiteSpace(resultName) && !string.IsNullOrWhiteSpace(tableName) && !string.IsNullOrWhiteSpace(bakFile))
            {
                lock (dictLock)
                {
                    nodeId = nodeId.Trim();
                    resultName = resultName.Trim();
                    tableName = tableName.Trim();
                    bakFile = bakFile.Trim();

                    //add node dictionary if not existant
                    if (!RestoreInfoDict.ContainsKey(nodeId))
                    {
                        RestoreInfoDict.Add(nodeId, new HashSet<BaseResultRestoreInfo>());
                    }
                    //add result to node dictionary if not existant
                    TableResultRestoreInfo currResInfo = new TableResultRestoreInfo(tableName, bakFile, nodeId, resultName);
                    currResInfo.Index = index;
                    currResInfo.LayoutGlobalID = layoutGlobID;

                    currResInfo.FunctionName = funcName;
                    currResInfo.SourceParameter=srcParName;

                    if (!RestoreInfoDict[nodeId].Contains(currResInfo))
                    {
                        RestoreInfoDict[nodeId].Add(currResInfo);
                    }
                    resInf = currResInfo;

                }
            }
            return resInf;
        }

        /// <summary>
        /// Collects the shadow backup references that the registered chart results require
        /// </summary>
        public HashSet<PropertyReference> GetRequiredShadowBackupRefs()
        {
            // Builds the union of the non-null references of all chart infos across every node;
            // the set removes duplicates using PropertyReference's own equality.
            HashSet<PropertyReference> res = new HashSet<PropertyReference>();
            if (RestoreInfoDict == null || RestoreInfoDict.Count == 0)
                return res;

            lock (dictLock)
            {
                foreach (HashSet<BaseResultRestoreInfo> resInfSet in RestoreInfoDict.Values)
                {
                    foreach (BaseResultRestoreInfo resInf in resInfSet)
                    {
                        if (resInf is ChartResultRestoreInfo chartResInf && chartResInf.RequiredReferences != null)
                        {
                            foreach (PropertyReference propRef in chartResInf.RequiredReferences)
                            {
                                if (propRef != null && !propRef.IsNullReference)
                                {
                                    res.Add(propRef);
                                }
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns all (file-name only) backup files that are registered under any node
        /// </summary>
        public HashSet<string> GetRegisteredBackupFiles()
        {
            // Unlike ClearNodeResults, this includes shadow-table files; names come back trimmed
            // and deduplicated across nodes.
            HashSet<string> bakFiles = new HashSet<string>();
            if (RestoreInfoDict == null || RestoreInfoDict.Count == 0)
                return bakFiles;

            lock (dictLock)
            {
                foreach (HashSet<BaseResultRestoreInfo> resInfSet in RestoreInfoDict.Values)
                {
                    foreach (BaseResultRestoreInfo resInf in resInfSet)
                    {
                        if (resInf is TableResultRestoreInfo tabResInf && !string.IsNullOrWhiteSpace(tabResInf.BackupFile))
                        {
                            bakFiles.Add(tabResInf.BackupFile.Trim());
                            continue;
                        }
                        if (resInf is ChartResultRestoreInfo chartResInf && !string.IsNullOrWhiteSpace(chartResInf.BackupFile))
                        {
                            bakFiles.Add(chartResInf.BackupFile.Trim());
                            continue;
                        }
                        if (resInf is ShadowTableRestoreInfo shdResInf && !string.IsNullOrWhiteSpace(shdResInf.BackupFile))
                        {
                            bakFiles.Add(shdResInf.BackupFile.Trim());
                            continue;
                        }
                        if (resInf is TextResultRestoreInfo txtResInf && !string.IsNullOrWhiteSpace(txtResInf.BackupFile))
                        {
                            bakFiles.Add(txtResInf.BackupFile.Trim());
                            continue;
                        }
                    }
                }
            }
            return bakFiles;
        }

        /// <summary>
        /// Returns all (file-name only) backup files that are registered for the given node
        /// </summary>
        public HashSet<string> GetRegisteredBackupFiles(string nodeId)
        {
            // Per-node version of the method above; a blank or unknown node gives an empty set.
            HashSet<string> bakFiles = new HashSet<string>();
            if (String.IsNullOrWhiteSpace(nodeId) || RestoreInfoDict == null || RestoreInfoDict.Count == 0)
                return bakFiles;

            lock (dictLock)
            {
                nodeId = nodeId.Trim();
                if (!RestoreInfoDict.ContainsKey(nodeId) || RestoreInfoDict[nodeId] == null)
                    return bakFiles;

                foreach (BaseResultRestoreInfo resInf in RestoreInfoDict[nodeId])
                {
                    if (resInf is TableResultRestoreInfo tabResInf && !string.IsNullOrWhiteSpace(tabResInf.BackupFile))
                    {
                        bakFiles.Add(tabResInf.BackupFile.Trim());
                        continue;
                    }
                    if (resInf is ChartResultRestoreInfo chartResInf && !string.IsNullOrWhiteSpace(chartResInf.BackupFile))
                    {
                        bakFiles.Add(chartResInf.BackupFile.Trim());
                        continue;
                    }
                    if (resInf is ShadowTableRestoreInfo shdResInf && !string.IsNullOrWhiteSpace(shdResInf.BackupFile))
                    {
                        bakFiles.Add(shdResInf.BackupFile.Trim());
                        continue;
                    }
                    if (resInf is TextResultRestoreInfo txtResInf && !string.IsNullOrWhiteSpace(txtResInf.BackupFile))
                    {
                        bakFiles.Add(txtResInf.BackupFile.Trim());
                        continue;
                    }
                }
            }
            return bakFiles;
        }

        /// <summary>
        /// Clears all restore info for a node and returns the backup files of its table, chart and text results
        /// </summary>
        public HashSet<string> ClearNodeResults(string nodeId)
        {
            // Removes the node's whole entry and returns the backup file names of its table, chart
            // and text infos only, without shadow files and untrimmed; Dictionary.Remove on a
            // missing key does nothing.
            HashSet<string> bakFiles = new HashSet<string>();

            
            if (!string.IsNullOrWhiteSpace(nodeId))
            {
                lock (dictLock)
                {
                    nodeId = nodeId.Trim();
                    if (RestoreInfoDict.Count > 0 && RestoreInfoDict.ContainsKey(nodeId))
                    {
                        foreach (BaseResultRestoreInfo currResInf in RestoreInfoDict[nodeId])
                        {
                            if (currResInf is TableResultRestoreInfo tabResInf)
                            {
                                if (!string.IsNullOrWhiteSpace(tabResInf.BackupFile)) {bakFiles.Add(tabResInf.BackupFile);}
                                continue;
                            }
                            if (currResInf is ChartResultRestoreInfo chartResInf)
                            {
                                if (!string.IsNullOrWhiteSpace(chartResInf.BackupFile)) {bakFiles.Add(chartResInf.BackupFile);}
                                continue;
                            }
                            if (currResInf is TextResultRestoreInfo txtResInf)
                            {
                                if (!string.IsNullOrWhiteSpace(txtResInf.BackupFile)) {bakFiles.Add(txtResInf.BackupFile); }
                                continue;
                            }
                        }
                        RestoreInfoDict[nodeId].Clear();
                    }
                    RestoreInfoDict.Remove(nodeId);
                }
            }
            return bakFiles;
        }
        /// <summary>
        /// Clears all restore info
        /// </summary>
        public void ClearAllResults()
        {
            // Empties the whole dictionary but does not touch the running-job maps or the backup
            // files.
            lock (dictLock)
            {
                RestoreInfoDict.Clear();
            }
        }


        /// <summary>
        /// Removes a specific result from restore info
        /// </summary>
        public void RemoveResult(string nodeId, string resultName)
        {
            // dictLock is taken here and again inside FindResultInfo, which the same thread may do
            // because Monitor locks are re-entrant, and holding it across both steps keeps the
            // entry from changing in between. The node's set stays in place even if it becomes
            // empty.
            lock (dictLock)
            {
                BaseResultRestoreInfo currResInfo = FindResultInfo(nodeId, resultName);
                if (currResInfo != null)
                {
                    RestoreInfoDict[nodeId].Remove(currResInfo);
                }
            }
        }
        /// <summary>
        /// Gets all restore infos for a specific node
        /// </summary>
        public HashSet<BaseResultRestoreInfo>? GetRestoreInfos(string nodeId)
        {
            // Returns the stored set itself, read without dictLock, so changes made to it affect
            // the registry directly.
            if (string.IsNullOrWhiteSpace(nodeId) || !RestoreInfoDict.ContainsKey(nodeId.Trim()))
                return null;
            return RestoreInfoDict[nodeId.Trim()];
        }

        /// <summary>
        /// if either of the arguments is empty or null null is returned
        /// </summary>
        public BaseResultRestoreInfo? FindResultInfo(string nodeId, string resultName)
        {
            // Searches the node's set one entry at a time with exact, case-sensitive comparison
            // and returns the first entry whose NodeID and ResultName match. The info type is not
            // compared, so when a table and a chart share a name, which one is returned depends on
            // set order.
            if (!string.IsNullOrWhiteSpace(nodeId) && !string.IsNullOrWhiteSpace(resultName))
            {
                nodeId = nodeId.Trim();
                resultName = resultName.Trim();
                lock (dictLock)
                {
                    if (RestoreInfoDict.Count > 0 && RestoreInfoDict.ContainsKey(nodeId))
                    {
                        foreach (BaseResultRestoreInfo resInf in RestoreInfoDict[nodeId])
                        {
                            if (resInf != null && string.Equals(resInf.NodeID, nodeId) && string.Equals(resInf.ResultName, resultName))
                            {
                                return resInf;
                            }
                        }
                    }
                }
            }
            return null;
        }
        #endregion registration


        #endregion
    }
}
