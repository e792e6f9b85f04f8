/*
 * Filter condition wrapper that stores, in the inherited _Condition, the database layer's
 * TextContains built from the column name and the search text.
 */
using DB_Sets = Database.Sets;
using DB_Filter = Database.TableOperations.Filters;
using DB_Filter_Schemas = Database.TableOperations.Filters.Schemas;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class TextContains : BaseCondition
    {
        public TextContains(string colName, string compValue)
        {
            _Condition = new DB_Filter_Schemas.TextContains(colName,compValue);
        }
    }
} //ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
