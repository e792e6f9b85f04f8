/*
 * Rebuilds each Guid from a 16-byte record, the layout GuidWriter writes.
 */
namespace Database.IO.Reader;

/// <summary>Reads 16-byte Guids.</summary>
public sealed class GuidReader(string path, int buffersize, bool randomAccess) : FixedSizeReader<Guid>(path, 16, buffersize, randomAccess)
{
    protected override Guid Decode(ReadOnlySpan<byte> record) => new(record);
}
