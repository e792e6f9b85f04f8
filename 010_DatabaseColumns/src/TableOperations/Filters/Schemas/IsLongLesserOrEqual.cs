/*
 * Forwards a column name and long value to BaseCondition<long>, adding no members.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class IsLongLesserOrEqual(string colName, long compValue) : BaseCondition<long>(colName, compValue);
