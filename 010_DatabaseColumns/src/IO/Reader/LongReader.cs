/*
 * Decodes LongWriter's 8-byte records; fixing little-endian order keeps files independent of
 * machine byte order.
 */
using System.Buffers.Binary;

namespace Database.IO.Reader;

/// <summary>Reads 8-byte little-endian longs.</summary>
public sealed class LongReader(string path, int buffersize, bool randomAccess) : FixedSizeReader<long>(path, 8, buffersize, randomAccess)
{
    protected override long Decode(ReadOnlySpan<byte> record) => BinaryPrimitives.ReadInt64LittleEndian(record);
}
