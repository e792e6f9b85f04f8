namespace dorvitec.SylaNo.Transport;

/// <summary>
/// Reads the given bytes first and then the inner stream: puts a line that was already consumed
/// back in front of the rest. Writes go to the inner stream. The inner stream is not disposed
/// with this one; its session owns it.
/// </summary>
internal sealed class PrefixedStream : ReadWrapperStream
{
    private readonly byte[] _prefix;
    private int _position;

    public PrefixedStream(byte[] prefix, Stream inner) : base(inner)
    {
        ArgumentNullException.ThrowIfNull(prefix);
        _prefix = prefix;
    }

    public override int Read(Span<byte> buffer)
    {
        if (TakePrefix(buffer) is int taken and > 0)
        {
            return taken;
        }

        return Inner.Read(buffer);
    }

    public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
    {
        if (TakePrefix(buffer.Span) is int taken and > 0)
        {
            return ValueTask.FromResult(taken);
        }

        return Inner.ReadAsync(buffer, cancellationToken);
    }

    private int TakePrefix(Span<byte> buffer)
    {
        int left = _prefix.Length - _position;
        if (left <= 0 || buffer.Length == 0)
        {
            return 0;
        }

        int taken = Math.Min(left, buffer.Length);
        _prefix.AsSpan(_position, taken).CopyTo(buffer);
        _position += taken;
        return taken;
    }
}
