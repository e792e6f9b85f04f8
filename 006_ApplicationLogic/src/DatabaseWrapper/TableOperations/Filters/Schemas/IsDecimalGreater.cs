/*
 * Five decimal comparison conditions. Each constructor stores in the inherited _Condition the
 * database-layer condition of the same name, built from the column name and the decimal value. The
 * comparison itself runs in the database layer.
 */
using DB_Sets = Database.Sets;
using DB_Filter = Database.TableOperations.Filters;
using DB_Filter_Schemas = Database.TableOperations.Filters.Schemas;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsDecimalGreater : BaseCondition
    {
        public IsDecimalGreater(string colName, decimal compValue)
        {
            _Condition = new DB_Filter_Schemas.IsDecimalGreater(colName, compValue);
        }
    }

    /// <summary>
    /// Only the wrapped database-layer class differs from IsDecimalGreater; the arguments pass
    /// through unchanged.
    /// </summary>
    public class IsDecimalGreaterOrEqual : BaseCondition
    {
        public IsDecimalGreaterOrEqual(string colName, decimal compValue)
        {
            _Condition = new DB_Filter_Schemas.IsDecimalGreaterOrEqual(colName, compValue);
        }
    }

    public class IsDecimalLesser : BaseCondition
    {
        public IsDecimalLesser(string colName, decimal compValue)
        {
            _Condition = new DB_Filter_Schemas.IsDecimalLesser(colName, compValue);
        }
    }

    /// <summary>
    /// Pairs with IsDecimalLesser in the same way that IsDecimalGreaterOrEqual pairs with
    /// IsDecimalGreater.
    /// </summary>
    public class IsDecimalLesserOrEqual : BaseCondition
    {
        public IsDecimalLesserOrEqual(string colName, decimal compValue)
        {
            _Condition = new DB_Filter_Schemas.IsDecimalLesserOrEqual(colName, compValue);
        }
    }

    public class IsDecimalNotEqual : BaseCondition
    {
        public IsDecimalNotEqual(string colName, decimal compValue)
        {
            _Condition = new DB_Filter_Schemas.IsDecimalNotEqual(colName, compValue);
        }
    }
} //ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
