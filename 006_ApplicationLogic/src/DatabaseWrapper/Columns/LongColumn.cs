/*
 * Column wrapper for long integers. CreateColumn builds a LongColumnHandler in the database's
 * underlying store with no data set, and Clone puts a handler clone into a new LongColumn.
 */
using DB_Sets = Database.Sets;
using DB_Columns = Database.Columns;
using Datasets = ApplicationLogic.DatabaseWrapper.Sets;

namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class LongColumn : BaseColumn
    {
        public override BaseColumn Clone()
        {
            DatabaseWrapper.DBLogger.Debug($"Clone Column '{GetName()}'");

            return new LongColumn() { _Column = _Column.Clone() };
        }
        
        public override void CreateColumn(DatabaseWrapper database, string colName, bool isOriginal = true)
        {
            DatabaseWrapper.DBLogger.Debug($"Create Long Column '{colName}'");

            _Column = DB_Columns.BaseColumnHandler.CreateColumnHandler(database._Database, colName, typeof(DB_Columns.LongColumnHandler), isOriginal, (DB_Sets.DataSet)null);
        }
        /// <summary>
        /// "0" prints whole numbers without group separators, e.g. 1234567.
        /// </summary>
        public override string GetDefaultFormatString()
        {
            return "0";
        }

        public LongColumn() { }
    }
} //ApplicationLogic.DatabaseWrapper.Columns
