using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class IsLongGreater(string colName, long compValue) : BaseCondition<long>(colName, compValue);
public sealed class IsLongGreaterOrEqual(string colName, long compValue) : BaseCondition<long>(colName, compValue);
public sealed class IsLongLesser(string colName, long compValue) : BaseCondition<long>(colName, compValue);
public sealed class IsLongLesserOrEqual(string colName, long compValue) : BaseCondition<long>(colName, compValue);
public sealed class IsLongNotEqual(string colName, long compValue) : BaseCondition<long>(colName, compValue);
