/*
 * Takes only a column name, passed to the non-generic BaseCondition, so it carries no comparison
 * value.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class IsNotNull(string colName) : BaseCondition(colName);
