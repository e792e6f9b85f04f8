namespace Database.IO.Writer;

/// <summary>
/// Append-only writer of records of one size. Every writer starts a new file named after the path
/// it is given plus a unique suffix, so files still read by clones of a column are never
/// overwritten. GetDataPath returns that file.
/// </summary>
public abstract class FixedSizeWriter<T>
{
    private readonly FileStream _stream;
    private readonly string _dataPath;
    private readonly byte[] _record;
    private int _count;

    protected FixedSizeWriter(string path, int recordSize, int buffersize)
    {
        _record = new byte[recordSize];
        _dataPath = DataFileName.New(path);
        _stream = new FileStream(_dataPath, FileMode.CreateNew, FileAccess.Write, FileShare.Read, Math.Max(4096, buffersize * recordSize));
    }

    public void Write(T value)
    {
        Encode(value, _record);
        _stream.Write(_record);
        _count++;
    }

    protected abstract void Encode(T value, Span<byte> record);

    public int Count() => _count;

    public string GetDataPath() => _dataPath;

    public void Close() => _stream.Dispose();
}
