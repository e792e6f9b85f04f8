namespace Database.IO.Writer;

/// <summary>Writes one byte per value: 0 false, 1 true, 2 null.</summary>
public sealed class BoolWriter(string path, int buffersize) : FixedSizeWriter<bool?>(path, 1, buffersize)
{
    protected override void Encode(bool? value, Span<byte> record) => record[0] = value switch { false => 0, true => 1, null => 2 };
}
