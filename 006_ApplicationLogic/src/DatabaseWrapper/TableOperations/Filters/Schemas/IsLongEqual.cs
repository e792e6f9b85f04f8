/*
 * Filter condition wrapper that stores, in the inherited _Condition, the database layer's
 * IsLongEqual built from the column name and the long value.
 */
using DB_Sets = Database.Sets;
using DB_Filter = Database.TableOperations.Filters;
using DB_Filter_Schemas = Database.TableOperations.Filters.Schemas;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsLongEqual : BaseCondition
    {
        public IsLongEqual(string colName, long compValue)
        {
            _Condition = new DB_Filter_Schemas.IsLongEqual(colName, compValue);
        }
    }
} //ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
