using DB_Filter = Database.TableOperations.Filters;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters
{
    /// <summary>
    /// Base of the filter conditions: each subclass builds the database-layer condition of the
    /// same name and keeps it here.
    /// </summary>
    public abstract class BaseCondition
    {
        internal DB_Filter.BaseCondition _Condition;
    }
}
