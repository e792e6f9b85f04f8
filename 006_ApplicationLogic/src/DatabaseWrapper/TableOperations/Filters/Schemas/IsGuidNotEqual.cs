/*
 * Filter condition wrapper that stores, in the inherited _Condition, the database layer's
 * IsGuidNotEqual built from the column name and the Guid value.
 */
using System;
using DB_Sets = Database.Sets;
using DB_Filter = Database.TableOperations.Filters;
using DB_Filter_Schemas = Database.TableOperations.Filters.Schemas;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class IsGuidNotEqual : BaseCondition
    {
        public IsGuidNotEqual(string colName, Guid compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsGuidNotEqual(colName,compValue);
        }
    }
} //ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
