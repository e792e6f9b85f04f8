/*
 * Column wrapper for text. CreateColumn builds a CachedStrVariableColumnHandler with no data set,
 * which is the handler type ConvertFromWrapper returns for TextColumn. Clone puts a handler clone
 * into a new TextColumn, and the empty default format is kept.
 */
using DB_Sets = Database.Sets;
using DB_Columns = Database.Columns;
using Datasets = ApplicationLogic.DatabaseWrapper.Sets;

namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class TextColumn : BaseColumn
    {
        public override BaseColumn Clone()
        {
            DatabaseWrapper.DBLogger.Debug($"Clone Column '{GetName()}'");

            return new TextColumn() { _Column = _Column.Clone() };
        }

        public override void CreateColumn(DatabaseWrapper database, string colName, bool isOriginal = true)
        {
            DatabaseWrapper.DBLogger.Debug($"Create Text Column '{colName}'");

            _Column = DB_Columns.BaseColumnHandler.CreateColumnHandler(database._Database, colName, typeof(DB_Columns.CachedStrVariableColumnHandler),isOriginal, (DB_Sets.DataSet)null);
        }

        public TextColumn() { }
    }
} //ApplicationLogic.DatabaseWrapper.Columns
