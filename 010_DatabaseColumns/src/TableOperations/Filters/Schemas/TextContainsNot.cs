/*
 * Passes a column name and string value to BaseCondition<string>, adding no members.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class TextContainsNot(string colName, string compValue) : BaseCondition<string>(colName, compValue);
