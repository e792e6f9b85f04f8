namespace Database.IO.Reader;

/// <summary>Reads one byte per value: 0 false, 1 true, 2 null.</summary>
public sealed class BoolReader(string path, int buffersize, bool randomAccess) : FixedSizeReader<bool?>(path, 1, buffersize, randomAccess)
{
    protected override bool? Decode(ReadOnlySpan<byte> record) => record[0] switch { 0 => false, 1 => true, _ => null };
}
