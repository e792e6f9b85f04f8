using System;
using System.Collections.Generic;

namespace ApplicationLogic.Results.ResultRestore
{
    /// <summary>
    /// Restores a chart result from its backup file, with the global ids of its chart and series
    /// layouts and the references its series need.
    /// </summary>
    [Serializable()]
    public class ChartResultRestoreInfo : LayoutedResultRestoreInfo
    {
        public string BackupFile
        {
            get; set;
        }

        public string FunctionName
        {
            get; set;
        }

        public HashSet<Guid> SeriesLayoutGlobalIDs
        {
            get; set;
        } = new HashSet<Guid>();

        public HashSet<PropertyReference> RequiredReferences
        {
            get; set;
        } = new HashSet<PropertyReference>();

        public ChartResultRestoreInfo()
        {
        }

        public ChartResultRestoreInfo(string backupFile, string nodeId, string resultName)
            : base(nodeId, resultName)
        {
            this.BackupFile = backupFile;
        }
    }
}
