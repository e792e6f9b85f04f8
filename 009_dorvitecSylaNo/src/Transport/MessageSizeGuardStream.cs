namespace dorvitec.SylaNo.Transport;

/// <summary>
/// Passes reads through and counts the bytes of the current line. A JSON-RPC line longer than
/// the limit fails the read with an <see cref="IOException"/>, which ends the session instead of
/// buffering a request of any size. Writes go to the inner stream, which is not disposed with
/// this one.
/// </summary>
internal sealed class MessageSizeGuardStream : ReadWrapperStream
{
    private readonly int _maxRequestBytes;
    private long _lineBytes;
    private bool _failed;

    public MessageSizeGuardStream(Stream inner, int maxRequestBytes) : base(inner)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(maxRequestBytes, 1);
        _maxRequestBytes = maxRequestBytes;
    }

    public override int Read(Span<byte> buffer)
    {
        ThrowIfFailed();
        int read = Inner.Read(buffer);
        Count(buffer[..read]);
        return read;
    }

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
    {
        ThrowIfFailed();
        int read = await Inner.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
        Count(buffer.Span[..read]);
        return read;
    }

    private void Count(ReadOnlySpan<byte> data)
    {
        // Every line that ends in this read is checked with what came before it; the rest is
        // the start of the next line.
        int newline = data.IndexOf((byte)'\n');
        while (newline >= 0)
        {
            if (_lineBytes + newline > _maxRequestBytes)
            {
                Fail();
            }

            _lineBytes = 0;
            data = data[(newline + 1)..];
            newline = data.IndexOf((byte)'\n');
        }

        _lineBytes += data.Length;
        if (_lineBytes > _maxRequestBytes)
        {
            Fail();
        }
    }

    private void Fail()
    {
        _failed = true;
        ThrowIfFailed();
    }

    private void ThrowIfFailed()
    {
        if (_failed)
        {
            throw new IOException($"A request is longer than {_maxRequestBytes} bytes; the session is ended.");
        }
    }
}
