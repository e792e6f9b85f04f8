using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class IsDecimalGreater(string colName, decimal compValue) : BaseCondition<decimal>(colName, compValue);
public sealed class IsDecimalGreaterOrEqual(string colName, decimal compValue) : BaseCondition<decimal>(colName, compValue);
public sealed class IsDecimalLesser(string colName, decimal compValue) : BaseCondition<decimal>(colName, compValue);
public sealed class IsDecimalLesserOrEqual(string colName, decimal compValue) : BaseCondition<decimal>(colName, compValue);
public sealed class IsDecimalNotEqual(string colName, decimal compValue) : BaseCondition<decimal>(colName, compValue);
