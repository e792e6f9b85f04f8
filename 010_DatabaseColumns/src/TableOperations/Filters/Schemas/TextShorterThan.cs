/*
 * Forwards a column name and int value unchanged to BaseCondition<int>, with no behaviour of its
 * own.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class TextShorterThan(string colName, int compValue) : BaseCondition<int>(colName, compValue);
