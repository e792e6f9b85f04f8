/*
 * Column wrapper for GUIDs. CreateColumn builds a GuidColumnHandler in the database's underlying
 * store with no data set, and Clone puts a handler clone into a new GuidColumn.
 */
using System;
using DB_Sets = Database.Sets;
using DB_Columns = Database.Columns;
using Datasets = ApplicationLogic.DatabaseWrapper.Sets;

namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class GuidColumn : BaseColumn
    {
        public override BaseColumn Clone()
        {
            DatabaseWrapper.DBLogger.Debug($"Clone Column '{GetName()}'");

            return new GuidColumn() { _Column = _Column.Clone() };
        }
        
        public override void CreateColumn(DatabaseWrapper database, string colName, bool isOriginal = true)
        {
            DatabaseWrapper.DBLogger.Debug($"Create Guid Column '{colName}'");

            _Column = DB_Columns.BaseColumnHandler.CreateColumnHandler(database._Database, colName, typeof(DB_Columns.GuidColumnHandler), isOriginal, (DB_Sets.DataSet)null);
        }
        /// <summary>
        /// Stays empty like the base, so GUID values get no format pattern.
        /// </summary>
        public override string GetDefaultFormatString()
        {
            return "";
        }
        public GuidColumn() { }
    }
} //ApplicationLogic.DatabaseWrapper.Columns
