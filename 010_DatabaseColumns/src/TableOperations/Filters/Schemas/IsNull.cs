/*
 * Takes only a column name for the non-generic BaseCondition, so no comparison value is stored.
 */
using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class IsNull(string colName) : BaseCondition(colName);
