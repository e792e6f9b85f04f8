/*
 * Filter condition wrapper that needs only a column name and stores the database layer's IsNull
 * condition in the inherited _Condition.
 */
using DB_Sets = Database.Sets;
using DB_Filter = Database.TableOperations.Filters;
using DB_Filter_Schemas = Database.TableOperations.Filters.Schemas;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsNull : BaseCondition
    {
        public IsNull(string colName) 
        {
            _Condition = new DB_Filter_Schemas.IsNull(colName);
        }
    }
} //ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
