/*
 * Appends each Guid as a 16-byte record, exactly what TryWriteBytes fills.
 */
namespace Database.IO.Writer;

/// <summary>Writes 16-byte Guids.</summary>
public sealed class GuidWriter(string path, int buffersize) : FixedSizeWriter<Guid>(path, 16, buffersize)
{
    protected override void Encode(Guid value, Span<byte> record) => value.TryWriteBytes(record);
}
