/*
 * Passes a column name and int value to BaseCondition<int>; declares nothing else.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class TextLengthEqualsNot(string colName, int compValue) : BaseCondition<int>(colName, compValue);
