/*
 * Passes a column name and Guid value straight to BaseCondition<Guid>, adding no members.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class IsGuidNotEqual(string colName, Guid compValue) : BaseCondition<Guid>(colName, compValue);
