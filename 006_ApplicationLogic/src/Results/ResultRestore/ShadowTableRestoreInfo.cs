/*
 * Carries what is needed to restore a shadow table result: the table name and backup file, plus
 * the node id and result name passed to BaseResultRestoreInfo.
 */
using System;

namespace ApplicationLogic.Results.ResultRestore
{
    [Serializable()]
    public class ShadowTableRestoreInfo: BaseResultRestoreInfo
    {
        public string TableName
        {
            get; set;
        }

        public string BackupFile
        {
            get; set;
        }

        public ShadowTableRestoreInfo()
        {
        }

        public ShadowTableRestoreInfo(string tableName, string backupFile, string nodeId, string resultName)
            : base(nodeId, resultName)
        {
            this.TableName = tableName;
            this.BackupFile = backupFile;
        }
    }
}
