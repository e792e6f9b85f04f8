using System.Buffers.Binary;

namespace Database.IO.Writer;

/// <summary>Writes dates as their 8-byte tick count.</summary>
public sealed class DateWriter(string path, int buffersize) : FixedSizeWriter<DateTime>(path, 8, buffersize)
{
    protected override void Encode(DateTime value, Span<byte> record) => BinaryPrimitives.WriteInt64LittleEndian(record, value.Ticks);
}
