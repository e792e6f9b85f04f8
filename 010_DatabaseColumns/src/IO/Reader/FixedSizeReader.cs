namespace Database.IO.Reader;

/// <summary>
/// Random-access reader of a data file made of records of one size. Reads go through a buffer of
/// buffersize records; a read inside the buffered range costs no file access.
/// </summary>
public abstract class FixedSizeReader<T>
{
    private readonly FileStream _stream;
    private readonly int _recordSize;
    private readonly byte[] _buffer;
    private readonly int _count;
    private int _bufferStart = -1;
    private int _bufferCount;

    protected FixedSizeReader(string path, int recordSize, int buffersize, bool randomAccess)
    {
        _recordSize = recordSize;
        _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096,
            randomAccess ? FileOptions.RandomAccess : FileOptions.SequentialScan);
        _count = (int)(_stream.Length / recordSize);
        _buffer = new byte[Math.Max(1, buffersize) * recordSize];
    }

    public int Count() => _count;

    public T ReadAt(int index)
    {
        if (index < 0 || index >= _count)
            throw new ArgumentOutOfRangeException(nameof(index), index, $"The data file holds {_count} values");
        if (_bufferStart < 0 || index < _bufferStart || index >= _bufferStart + _bufferCount)
        {
            _stream.Position = (long)index * _recordSize;
            int wanted = Math.Min(_buffer.Length / _recordSize, _count - index) * _recordSize;
            _stream.ReadExactly(_buffer, 0, wanted);
            _bufferStart = index;
            _bufferCount = wanted / _recordSize;
        }
        return Decode(_buffer.AsSpan((index - _bufferStart) * _recordSize, _recordSize));
    }

    protected abstract T Decode(ReadOnlySpan<byte> record);

    public void Close() => _stream.Dispose();
}
