/*
 * Encodes each decimal into a 16-byte record that DecimalReader decodes, and FixedSizeWriter
 * appends it.
 */
using System.Buffers.Binary;

namespace Database.IO.Writer;

/// <summary>Writes decimals as their four 32-bit parts (decimal.GetBits order).</summary>
public sealed class DecimalWriter(string path, int buffersize) : FixedSizeWriter<decimal>(path, 16, buffersize)
{
    protected override void Encode(decimal value, Span<byte> record)
    {
        // The stack buffer avoids allocating an int array for each written value.
        Span<int> bits = stackalloc int[4];
        decimal.GetBits(value, bits);
        for (int i = 0; i < 4; i++)
            BinaryPrimitives.WriteInt32LittleEndian(record[(i * 4)..], bits[i]);
    }
}
