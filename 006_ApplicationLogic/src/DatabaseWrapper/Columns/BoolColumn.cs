/*
 * Column wrapper for booleans. CreateColumn builds a BoolColumnHandler in the database's
 * underlying store with no data set, and Clone puts a handler clone into a new BoolColumn. It
 * keeps the inherited empty default format string.
 */
using System;
using DB_Sets = Database.Sets;
using DB_Columns = Database.Columns;
using Datasets = ApplicationLogic.DatabaseWrapper.Sets;

namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class BoolColumn : BaseColumn
    {
        public override BaseColumn Clone()
        {
            DatabaseWrapper.DBLogger.Debug($"Clone Column '{GetName()}'");

            return new BoolColumn() { _Column = _Column.Clone() };
        }

        public override void CreateColumn(DatabaseWrapper database, string colName, bool isOriginal = true)
        {
            DatabaseWrapper.DBLogger.Debug($"Create Boolean Column '{colName}'");

            _Column = DB_Columns.BaseColumnHandler.CreateColumnHandler(database._Database, colName, typeof(DB_Columns.BoolColumnHandler), isOriginal, (DB_Sets.DataSet)null);
        }

        public BoolColumn() { }
    }
} //ApplicationLogic.DatabaseWrapper.Columns
