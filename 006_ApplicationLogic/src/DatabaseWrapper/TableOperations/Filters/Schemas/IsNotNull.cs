/*
 * Filter condition wrapper that needs only a column name and stores the database layer's IsNotNull
 * condition in the inherited _Condition.
 */
using DB_Sets = Database.Sets;
using DB_Filter = Database.TableOperations.Filters;
using DB_Filter_Schemas = Database.TableOperations.Filters.Schemas;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsNotNull : BaseCondition
    {
        public IsNotNull(string colName)
        {
            _Condition = new DB_Filter_Schemas.IsNotNull(colName);
        }
    }
} //ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
