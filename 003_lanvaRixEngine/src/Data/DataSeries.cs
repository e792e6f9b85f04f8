/*
 * A typed column that keeps a parallel list of flags, so a gap stays distinct from a stored
 * default value. The boxed view is cached, and each append drops the cache.
 */
namespace lanvaRix.Data;

/// <summary>
/// A named column of values of type <typeparamref name="T"/>; entries may be null (gaps).
/// </summary>
public sealed class DataSeries<T> : IDataSeries
{
    private readonly List<T> _values = new();
    /// <summary>
    /// Index i here always matches index i in _values, because both lists grow in every Add and
    /// AddNull.
    /// </summary>
    private readonly List<bool> _isNull = new();
    private object?[]? _boxed;

    public DataSeries(string name)
    {
        Name = name;
    }

    public DataSeries(string name, IEnumerable<T> values) : this(name)
    {
        foreach (var v in values)
            Add(v);
    }

    public string Name { get; }

    /// <summary>
    /// Nullable is unwrapped, so int? gives Int32. Any other type, such as byte or Guid, gives
    /// String.
    /// </summary>
    public SeriesDataType DataType { get; } = DataTypeOf(typeof(T));

    public int Count => _values.Count;

    /// <summary>
    /// Built on first read and kept until the next Add or AddNull.
    /// </summary>
    public IReadOnlyList<object?> ValuesAsObjects
    {
        get
        {
            if (_boxed is null)
            {
                // Each rebuild makes a new array, so a list returned earlier keeps its old
                // contents after later appends.
                var boxed = new object?[_values.Count];
                for (int i = 0; i < boxed.Length; i++)
                    boxed[i] = _isNull[i] ? null : _values[i];
                _boxed = boxed;
            }
            return _boxed;
        }
    }

    public void Add(T value)
    {
        _values.Add(value);
        // A null reference or an empty Nullable counts as a gap, the same as AddNull.
        _isNull.Add(value is null);
        _boxed = null;
    }

    public void AddNull()
    {
        // The placeholder keeps the two lists aligned. For int it stores 0, but ValuesAsObjects
        // still yields null because of the flag.
        _values.Add(default!);
        _isNull.Add(true);
        _boxed = null;
    }

    private static SeriesDataType DataTypeOf(Type type)
    {
        var t = Nullable.GetUnderlyingType(type) ?? type;
        if (t == typeof(int)) return SeriesDataType.Int32;
        if (t == typeof(long)) return SeriesDataType.Int64;
        if (t == typeof(decimal)) return SeriesDataType.Decimal;
        if (t == typeof(float)) return SeriesDataType.Float;
        if (t == typeof(DateTime)) return SeriesDataType.DateTime;
        if (t == typeof(bool)) return SeriesDataType.Boolean;
        if (t == typeof(double)) return SeriesDataType.Double;
        if (t == typeof(TimeSpan)) return SeriesDataType.TimeSpan;
        if (t == typeof(uint)) return SeriesDataType.UInt;
        if (t == typeof(ulong)) return SeriesDataType.ULong;
        return SeriesDataType.String;
    }
}
