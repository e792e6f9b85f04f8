/*
 * Passes the regex string as the comparison value, with the column name, to BaseCondition<string>.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class TextMatchesRegex(string colName, string regex) : BaseCondition<string>(colName, regex);
