/*
 * Filter condition wrapper that stores, in the inherited _Condition, the database layer's
 * TextEndsNotWith built from the column name and the suffix text.
 */
using DB_Sets = Database.Sets;
using DB_Filter = Database.TableOperations.Filters;
using DB_Filter_Schemas = Database.TableOperations.Filters.Schemas;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class TextEndsNotWith : BaseCondition
    {
        public TextEndsNotWith(string colName, string compValue)
        {
            _Condition = new DB_Filter_Schemas.TextEndsNotWith(colName, compValue);
        }
    }
} //ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
