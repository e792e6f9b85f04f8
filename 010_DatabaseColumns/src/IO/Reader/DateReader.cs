using System.Buffers.Binary;

namespace Database.IO.Reader;

/// <summary>Reads dates stored as their 8-byte tick count.</summary>
public sealed class DateReader(string path, int buffersize, bool randomAccess) : FixedSizeReader<DateTime>(path, 8, buffersize, randomAccess)
{
    protected override DateTime Decode(ReadOnlySpan<byte> record) => new(BinaryPrimitives.ReadInt64LittleEndian(record));
}
