/*
 * Passes a column name and string value to BaseCondition<string>, adding no members.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class TextStartsNotWith(string colName, string compValue) : BaseCondition<string>(colName, compValue);
