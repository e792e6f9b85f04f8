using Database.TableOperations.Filters;

namespace Database.TableOperations.Filters.Schemas;

public sealed class TextLengthEquals(string colName, int compValue) : BaseCondition<int>(colName, compValue);
public sealed class TextLengthEqualsNot(string colName, int compValue) : BaseCondition<int>(colName, compValue);
public sealed class TextLongerThan(string colName, int compValue) : BaseCondition<int>(colName, compValue);
public sealed class TextMatchesRegex(string colName, string regex) : BaseCondition<string>(colName, regex);
public sealed class TextShorterThan(string colName, int compValue) : BaseCondition<int>(colName, compValue);
public sealed class TextStartsNotWith(string colName, string compValue) : BaseCondition<string>(colName, compValue);
public sealed class TextStartsWith(string colName, string compValue) : BaseCondition<string>(colName, compValue);
