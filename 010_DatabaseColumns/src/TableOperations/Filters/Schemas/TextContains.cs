/*
 * Forwards its column name and string comparison value to BaseCondition<string>, with no behaviour
 * of its own.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class TextContains(string colName, string compValue) : BaseCondition<string>(colName, compValue);
