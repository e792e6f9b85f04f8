/*
 * Index column wrapper that needs no database. Its constructor, Clone and CreateColumn each create
 * a new IndexColumnHandler, so Clone copies no state. CreateColumn ignores all its arguments, and
 * none of these log.
 */
using DB_Sets = Database.Sets;
using DB_Columns = Database.Columns;
using Datasets = ApplicationLogic.DatabaseWrapper.Sets;

namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class IndexColumn : BaseColumn
    {
        public IndexColumn() 
        {
            _Column = new DB_Columns.IndexColumnHandler();
        }

        public override BaseColumn Clone()
        {
            return new IndexColumn() { _Column = new DB_Columns.IndexColumnHandler()};
        }

        public override void CreateColumn(DatabaseWrapper database, string colName, bool isOriginal = true)
        {
            _Column = new DB_Columns.IndexColumnHandler();
        }
    }
} //ApplicationLogic.DatabaseWrapper.Columns
