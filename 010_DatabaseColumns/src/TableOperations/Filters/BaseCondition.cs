namespace Database.TableOperations.Filters;

/// <summary>
/// A filter condition on one column, as the application builds it. Nothing in this product
/// evaluates a condition, so a condition holds what it is given.
/// </summary>
public abstract class BaseCondition
{
    public string ColumnName { get; }

    protected BaseCondition(string colName)
    {
        ColumnName = colName;
    }
}

/// <summary>A condition comparing the column with one value.</summary>
public abstract class BaseCondition<T> : BaseCondition
{
    public T CompareValue { get; }

    protected BaseCondition(string colName, T compValue) : base(colName)
    {
        CompareValue = compValue;
    }
}
