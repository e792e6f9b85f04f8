/*
 * Passes its column name and long comparison value to BaseCondition<long>; declares nothing else.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class IsLongNotEqual(string colName, long compValue) : BaseCondition<long>(colName, compValue);
