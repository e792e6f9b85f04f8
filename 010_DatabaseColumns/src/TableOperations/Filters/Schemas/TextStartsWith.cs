/*
 * Hands its column name and string comparison value to BaseCondition<string>; declares nothing
 * else.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class TextStartsWith(string colName, string compValue) : BaseCondition<string>(colName, compValue);
