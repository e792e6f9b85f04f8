/*
 * Column wrapper for times. CreateColumn builds a TimeColumnHandler in the database's underlying
 * store with no data set, and Clone puts a handler clone into a new TimeColumn.
 */
using DB_Sets = Database.Sets;
using DB_Columns = Database.Columns;
using Datasets = ApplicationLogic.DatabaseWrapper.Sets;

namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class TimeColumn : BaseColumn
    {
        public override BaseColumn Clone()
        {
            DatabaseWrapper.DBLogger.Debug($"Clone Column '{GetName()}'");

            return new TimeColumn() { _Column = _Column.Clone() };
        }

        public override void CreateColumn(DatabaseWrapper database, string colName, bool isOriginal = true)
        {
            DatabaseWrapper.DBLogger.Debug($"Create Time Column '{colName}'");

            _Column = DB_Columns.BaseColumnHandler.CreateColumnHandler(database._Database, colName, typeof(DB_Columns.TimeColumnHandler), isOriginal, (DB_Sets.DataSet)null);
        }
        
        /// <summary>
        /// "T" is the .NET standard long time pattern of the current culture.
        /// </summary>
        public override string GetDefaultFormatString()
        {
            return "T";
        }
        public TimeColumn() {}
    }
} //ApplicationLogic.DatabaseWrapper.Columns
