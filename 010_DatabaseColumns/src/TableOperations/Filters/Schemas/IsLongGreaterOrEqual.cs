/*
 * Passes a column name and long value unchanged to BaseCondition<long>; nothing else is declared.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class IsLongGreaterOrEqual(string colName, long compValue) : BaseCondition<long>(colName, compValue);
