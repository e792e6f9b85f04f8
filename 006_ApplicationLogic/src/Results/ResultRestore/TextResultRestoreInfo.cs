/*
 * Records the backup file of a text result to restore, with the node id and result name kept by
 * BaseResultRestoreInfo.
 */
using System;

namespace ApplicationLogic.Results.ResultRestore
{
    [Serializable()]
    public class TextResultRestoreInfo: BaseResultRestoreInfo
    {
        public TextResultRestoreInfo()
        {
        }

        public string BackupFile
        {
            get; set;
        }

        public TextResultRestoreInfo(string backupFile, string nodeId, string resultName)
            : base(nodeId, resultName)
        {
            this.BackupFile= backupFile;
        }
    }
}
