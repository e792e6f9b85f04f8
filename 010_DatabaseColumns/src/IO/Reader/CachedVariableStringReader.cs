namespace Database.IO.Reader;

/// <summary>
/// Text reader that keeps up to buffersize values it has read, so rows read again (unsorted index
/// sets, repeated lookups) are served from memory. The cache is emptied when full.
/// </summary>
public sealed class CachedVariableStringReader : VariableStringReader
{
    private readonly Dictionary<int, string?> _cache = [];
    private readonly int _capacity;

    public CachedVariableStringReader(string path, int buffersize, bool randomAccess) : base(path, buffersize, randomAccess)
    {
        _capacity = Math.Max(1, buffersize);
    }

    public override string? ReadAt(int index)
    {
        if (_cache.TryGetValue(index, out string? value))
            return value;
        if (_cache.Count >= _capacity)
            _cache.Clear();
        value = base.ReadAt(index);
        _cache[index] = value;
        return value;
    }
}
