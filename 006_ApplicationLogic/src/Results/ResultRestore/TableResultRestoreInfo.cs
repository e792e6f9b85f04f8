/*
 * Carries what is needed to restore a table result: table name, backup file, function name and
 * source parameter, with node id and result name passed on to LayoutedResultRestoreInfo.
 */
using System;

namespace ApplicationLogic.Results.ResultRestore
{
    [Serializable()]
    public class TableResultRestoreInfo : LayoutedResultRestoreInfo
    {
        public string TableName
        {
            get; set;
        }

        public string FunctionName
        {
            get; set;
        }

        public string SourceParameter
        {
            get; set;
        }

        public string BackupFile
        {
            get; set;
        }

        public TableResultRestoreInfo()
        {
        }

        /// <summary>
        /// FunctionName and SourceParameter are not set here and stay null unless assigned
        /// afterwards.
        /// </summary>
        public TableResultRestoreInfo(string tableName, string backupFile, string nodeId, string resultName)
            : base(nodeId, resultName)
        {
            this.TableName = tableName;
            this.BackupFile = backupFile;
        }
    }
}
