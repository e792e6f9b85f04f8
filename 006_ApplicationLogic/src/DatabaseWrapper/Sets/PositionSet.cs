/*
 * Wraps the database layer's PositionSet, created for the given database's underlying store.
 * AddIndex and IndexAt forward their arguments unchanged, and Count reports the inner set's
 * ValueCount.
 */
using DB_Sets = Database.Sets;
using DB_Columns = Database.Columns;

namespace ApplicationLogic.DatabaseWrapper.Sets
{
    public class PositionSet
    {
        internal Database.Sets.PositionSet _PositionSet;

        public PositionSet(DatabaseWrapper database)
        {
            _PositionSet = new Database.Sets.PositionSet(database._Database);
        }

        public void AddIndex(int index)
        {
            _PositionSet.AddIndex(index);
        }

        public int IndexAt(int position)
        {
            return _PositionSet.IndexAt(position);
        }

        public int Count()
        {
            return _PositionSet.ValueCount;
        }
    }
} //ApplicationLogic.DatabaseWrapper.Sets
