using System.Buffers.Binary;
using System.Text;

namespace Database.IO.Writer;

/// <summary>
/// Appends text values: per value a 32-bit length (-1 for null) and the UTF-8 bytes. Writes a new
/// file beside the given path (see GetDataPath).
/// </summary>
public class VariableStringWriter
{
    private readonly FileStream _stream;
    private readonly string _dataPath;
    private readonly byte[] _length = new byte[4];
    private int _count;

    public VariableStringWriter(string path, int buffersize)
    {
        _dataPath = DataFileName.New(path);
        _stream = new FileStream(_dataPath, FileMode.CreateNew, FileAccess.Write, FileShare.Read, Math.Max(4096, Math.Min(buffersize, 100_000) * 32));
    }

    public void Write(string? value)
    {
        if (value == null)
        {
            BinaryPrimitives.WriteInt32LittleEndian(_length, -1);
            _stream.Write(_length);
        }
        else
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            BinaryPrimitives.WriteInt32LittleEndian(_length, bytes.Length);
            _stream.Write(_length);
            _stream.Write(bytes);
        }
        _count++;
    }

    public int Count() => _count;

    public string GetDataPath() => _dataPath;

    public void Close() => _stream.Dispose();
}
