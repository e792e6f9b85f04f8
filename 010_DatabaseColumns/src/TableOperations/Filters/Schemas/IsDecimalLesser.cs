/*
 * Passes a column name and decimal value unchanged to BaseCondition<decimal>, adding no members.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class IsDecimalLesser(string colName, decimal compValue) : BaseCondition<decimal>(colName, compValue);
