/*
 * Hands a column name and string value straight to BaseCondition<string>; nothing else is
 * declared.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class TextEndsNotWith(string colName, string compValue) : BaseCondition<string>(colName, compValue);
