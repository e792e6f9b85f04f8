/*
 * Appends each long as an 8-byte little-endian record for LongReader through FixedSizeWriter's
 * reused buffer.
 */
using System.Buffers.Binary;

namespace Database.IO.Writer;

/// <summary>Writes 8-byte little-endian longs.</summary>
public sealed class LongWriter(string path, int buffersize) : FixedSizeWriter<long>(path, 8, buffersize)
{
    protected override void Encode(long value, Span<byte> record) => BinaryPrimitives.WriteInt64LittleEndian(record, value);
}
