/*
 * Column wrapper for decimals. CreateColumn builds a DecimalColumnHandler with no data set, and
 * Clone puts a handler clone into a new DecimalColumn.
 */
using DB_Sets = Database.Sets;
using DB_Columns = Database.Columns;
using Datasets = ApplicationLogic.DatabaseWrapper.Sets;

namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class DecimalColumn : BaseColumn
    {
        /// <summary>
        /// Group separators with one to four decimals, so 1234567.891 shows as 1,234,567.891 and 2
        /// as 2.0 in an English culture.
        /// </summary>
        public const string DefaultFormat = "#,###,##0.0###";
        public override BaseColumn Clone()
        {
            DatabaseWrapper.DBLogger.Debug($"Clone Column '{GetName()}'");

            return new DecimalColumn() { _Column = _Column.Clone() };
        }

        public override void CreateColumn(DatabaseWrapper database, string colName, bool isOriginal = true)
        {
            DatabaseWrapper.DBLogger.Debug($"Create Deciaml Column '{colName}'");

            _Column = DB_Columns.BaseColumnHandler.CreateColumnHandler(database._Database, colName, typeof(DB_Columns.DecimalColumnHandler), isOriginal, (DB_Sets.DataSet)null);
        }


        public override string GetDefaultFormatString()
        {
            return DefaultFormat;
        }

        public DecimalColumn() { }
    }
} //ApplicationLogic.DatabaseWrapper.Columns
