/*
 * Passes a column name and string value unchanged to BaseCondition<string>, adding no members.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class IsTextEqual(string colName, string compValue) : BaseCondition<string>(colName, compValue);
