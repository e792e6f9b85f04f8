/*
 * Forwards a column name and decimal value to BaseCondition<decimal>, with no behaviour of its
 * own.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class IsDecimalNotEqual(string colName, decimal compValue) : BaseCondition<decimal>(colName, compValue);
