/*
 * Decodes the 16-byte records that DecimalWriter writes, while FixedSizeReader handles buffering
 * and bounds checks.
 */
using System.Buffers.Binary;

namespace Database.IO.Reader;

/// <summary>Reads decimals stored as their four 32-bit parts (decimal.GetBits order).</summary>
public sealed class DecimalReader(string path, int buffersize, bool randomAccess) : FixedSizeReader<decimal>(path, 16, buffersize, randomAccess)
{
    /// <summary>
    /// The decimal(int[]) constructor takes the four parts in the order GetBits wrote them.
    /// </summary>
    protected override decimal Decode(ReadOnlySpan<byte> record) => new([
        BinaryPrimitives.ReadInt32LittleEndian(record),
        BinaryPrimitives.ReadInt32LittleEndian(record[4..]),
        BinaryPrimitives.ReadInt32LittleEndian(record[8..]),
        BinaryPrimitives.ReadInt32LittleEndian(record[12..])]);
}
