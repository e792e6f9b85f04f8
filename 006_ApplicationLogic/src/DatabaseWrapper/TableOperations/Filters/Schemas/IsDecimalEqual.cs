/*
 * Filter condition wrapper that stores, in the inherited _Condition, the database layer's
 * IsDecimalEqual built from the column name and the decimal value.
 */
using DB_Sets = Database.Sets;
using DB_Filter = Database.TableOperations.Filters;
using DB_Filter_Schemas = Database.TableOperations.Filters.Schemas;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsDecimalEqual : BaseCondition
    {
        public IsDecimalEqual(string colName, decimal compValue)
        {
            _Condition = new DB_Filter_Schemas.IsDecimalEqual(colName, compValue);
        }
    }
} //ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
