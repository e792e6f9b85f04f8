using ApplicationLogic.Apps;
using ApplicationLogic.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ApplicationLogic
{
    /// <summary>
    /// A captured view of a project at one point in time: the project as serialised text,
    /// the backup files it refers to, the capture time, its password and applet undo data.
    /// </summary>
    public sealed class ProjectSnapshot
    {
        /// <summary>
        /// The project, serialised to a string.
        /// </summary>
        public string SerializedProject { get; }

        /// <summary>
        /// Backup file names referenced by the project at capture time.
        /// </summary>
        public IReadOnlySet<string> ClaimedBackupFiles { get; }

        /// <summary>
        /// Stored exactly as passed. No time zone conversion happens here.
        /// </summary>
        public DateTime CapturedAt { get; }

        /// <summary>
        /// The project's password at capture time, or null when there was none.
        /// </summary>
        public string ProjectPassword { get; }

        /// <summary>
        /// Applet undo data, keyed by string.
        /// </summary>
        public IReadOnlyDictionary<string, AppTakeOverUndo> AppTakeOverUndos { get; }

        /// <summary>
        /// Building the undo dictionary throws on duplicate keys. An empty or null serialised
        /// project also throws. Backup names are matched case-insensitively, so names differing
        /// only in case count once.
        /// </summary>
        public ProjectSnapshot(string serializedProject, IEnumerable<string> claimedBackupFiles, DateTime capturedAt, string projectPassword, IEnumerable<KeyValuePair<string, AppTakeOverUndo>> appTakeOverUndos = null)
        {
            AppTakeOverUndos = new Dictionary<string, AppTakeOverUndo>(appTakeOverUndos ?? Array.Empty<KeyValuePair<string, AppTakeOverUndo>>());
            if (string.IsNullOrEmpty(serializedProject))
            {
                throw new ArgumentException("A snapshot needs a serialized project.", nameof(serializedProject));
            }
            SerializedProject = serializedProject;
            ClaimedBackupFiles = new HashSet<string>(claimedBackupFiles ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            CapturedAt = capturedAt;
            // Empty passwords are stored as null, so callers only need a null check.
            ProjectPassword = string.IsNullOrEmpty(projectPassword) ? null : projectPassword;
        }

        /// <summary>
        /// Whether a backup file is named by the snapshot. Case insensitive.
        /// </summary>
        public bool ClaimsBackupFile(string backupFile)
        {
            // Null or blank names are never claimed. The lookup trims the given name first.
            return !string.IsNullOrWhiteSpace(backupFile) && ClaimedBackupFiles.Contains(backupFile.Trim());
        }
    }

    /// <summary>
    /// Outcome of clearing snapshots: thawed nodes, nodes not thawed, the number of
    /// cleared nodes and the tables that could not be dropped.
    /// </summary>
    public sealed record SnapshotClearResult(
        IReadOnlyList<string> ThawedNodes,
        IReadOnlyList<string> NodesNotThawed,
        int ClearedNodes,
        IReadOnlyList<string> TablesNotDropped)
    {
        /// <summary>
        /// True when no node was left not thawed and no table was left not dropped.
        /// </summary>
        public bool Complete => NodesNotThawed.Count == 0 && TablesNotDropped.Count == 0;
    }
}
