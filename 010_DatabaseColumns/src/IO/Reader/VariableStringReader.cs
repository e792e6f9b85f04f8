using System.Buffers.Binary;
using System.Text;

namespace Database.IO.Reader;

/// <summary>
/// Reads a text data file: per value a 32-bit length (-1 for null) and the UTF-8 bytes. Opening
/// scans the file once for the value offsets, so any value can then be read directly.
/// </summary>
public class VariableStringReader
{
    private readonly FileStream _file;
    private readonly BufferedStream _stream;
    private readonly List<long> _offsets = [];
    private readonly byte[] _length = new byte[4];

    public VariableStringReader(string path, int buffersize, bool randomAccess)
    {
        _file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096,
            randomAccess ? FileOptions.RandomAccess : FileOptions.SequentialScan);
        _stream = new BufferedStream(_file, Math.Max(4096, Math.Min(buffersize, 100_000) * 32));
        long position = 0;
        long end = _file.Length;
        while (position < end)
        {
            _offsets.Add(position);
            _stream.Position = position;
            _stream.ReadExactly(_length);
            int length = BinaryPrimitives.ReadInt32LittleEndian(_length);
            position += 4 + Math.Max(0, length);
        }
    }

    public int Count() => _offsets.Count;

    public virtual string? ReadAt(int index)
    {
        _stream.Position = _offsets[index];
        _stream.ReadExactly(_length);
        int length = BinaryPrimitives.ReadInt32LittleEndian(_length);
        if (length < 0)
            return null;
        byte[] bytes = new byte[length];
        _stream.ReadExactly(bytes);
        return Encoding.UTF8.GetString(bytes);
    }

    public void Close()
    {
        _stream.Dispose();
        _file.Dispose();
    }
}
