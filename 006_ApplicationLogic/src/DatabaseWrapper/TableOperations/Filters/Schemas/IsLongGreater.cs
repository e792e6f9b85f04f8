/*
 * Five long comparison conditions. Each constructor stores in the inherited _Condition the
 * database-layer condition of the same name, built from the column name and the long value.
 * Evaluation happens in the database layer.
 */
using DB_Sets = Database.Sets;
using DB_Filter = Database.TableOperations.Filters;
using DB_Filter_Schemas = Database.TableOperations.Filters.Schemas;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsLongGreater : BaseCondition
    {
        public IsLongGreater(string colName, long compValue)
        {
            _Condition = new DB_Filter_Schemas.IsLongGreater(colName, compValue);
        }
    }

    /// <summary>
    /// Only the wrapped database-layer class differs from IsLongGreater; the arguments pass through
    /// unchanged.
    /// </summary>
    public class IsLongGreaterOrEqual : BaseCondition
    {
        public IsLongGreaterOrEqual(string colName, long compValue)
        {
            _Condition = new DB_Filter_Schemas.IsLongGreaterOrEqual(colName, compValue);
        }
    }

    public class IsLongLesser : BaseCondition
    {
        public IsLongLesser(string colName, long compValue)
        {
            _Condition = new DB_Filter_Schemas.IsLongLesser(colName, compValue);
        }
    }

    /// <summary>
    /// Pairs with IsLongLesser in the same way that IsLongGreaterOrEqual pairs with IsLongGreater.
    /// </summary>
    public class IsLongLesserOrEqual : BaseCondition
    {
        public IsLongLesserOrEqual(string colName, long compValue)
        {
            _Condition = new DB_Filter_Schemas.IsLongLesserOrEqual(colName, compValue);
        }
    }

    public class IsLongNotEqual : BaseCondition
    {
        public IsLongNotEqual(string colName, long compValue)
        {
            _Condition = new DB_Filter_Schemas.IsLongNotEqual(colName, compValue);
        }
    }
} //ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
