/*
 * Hands a column name and int comparison value to BaseCondition<int>, adding no members.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class TextLongerThan(string colName, int compValue) : BaseCondition<int>(colName, compValue);
