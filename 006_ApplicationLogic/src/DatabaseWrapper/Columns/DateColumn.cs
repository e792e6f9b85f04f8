/*
 * Column wrapper for dates. CreateColumn builds a DateColumnHandler in the database's underlying
 * store with no data set, and Clone puts a handler clone into a new DateColumn.
 */
using DB_Sets = Database.Sets;
using DB_Filter = Database.TableOperations.Filters;
using DB_Columns = Database.Columns;
using Datasets = ApplicationLogic.DatabaseWrapper.Sets;

namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class DateColumn : BaseColumn
    {
        public override BaseColumn Clone()
        {
            DatabaseWrapper.DBLogger.Debug($"Clone Column '{GetName()}'");

            return new DateColumn() { _Column = _Column.Clone() };
        }

        public override void CreateColumn(DatabaseWrapper database, string colName, bool isOriginal = true)
        {
            DatabaseWrapper.DBLogger.Debug($"Create Date Column '{colName}'");

            _Column = DB_Columns.BaseColumnHandler.CreateColumnHandler(database._Database, colName, typeof(DB_Columns.DateColumnHandler), isOriginal, (DB_Sets.DataSet)null);
        }

        /// <summary>
        /// "d" is the .NET standard short date pattern of the current culture.
        /// </summary>
        public override string GetDefaultFormatString()
        {
            return "d";
        }

        public DateColumn() { }
    }
} //ApplicationLogic.DatabaseWrapper.Columns
