namespace dorvitec.SylaNo.Transport;

/// <summary>
/// Passes reads through and counts the bytes of the current line. A JSON-RPC line longer than
/// the limit fails the read with an <see cref="IOException"/>, which ends the session instead of
/// buffering a request of any size. Writes go to the inner stream, which is not disposed with
/// this one.
/// </summary>
internal sealed class MessageSizeGuardStream : Stream
{
    private readonly Stream _inner;
    private readonly int _maxRequestBytes;
    private long _lineBytes;
    private bool _failed;

    public MessageSizeGuardStream(Stream inner, int maxRequestBytes)
    {
        ArgumentNullException.ThrowIfNull(inner);
        ArgumentOutOfRangeException.ThrowIfLessThan(maxRequestBytes, 1);
        _inner = inner;
        _maxRequestBytes = maxRequestBytes;
    }

    public override bool CanRead => true;

    public override bool CanSeek => false;

    public override bool CanWrite => _inner.CanWrite;

    public override long Length => throw new NotSupportedException();

    public override long Position
    {
        get => throw new NotSupportedException();
        set => throw new NotSupportedException();
    }

    public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

    public override int Read(Span<byte> buffer)
    {
        ThrowIfFailed();
        int read = _inner.Read(buffer);
        Count(buffer[..read]);
        return read;
    }

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
        ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
    {
        ThrowIfFailed();
        int read = await _inner.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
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

    public override void Write(byte[] buffer, int offset, int count) => _inner.Write(buffer, offset, count);

    public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
        _inner.WriteAsync(buffer, offset, count, cancellationToken);

    public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default) =>
        _inner.WriteAsync(buffer, cancellationToken);

    public override void Flush() => _inner.Flush();

    public override Task FlushAsync(CancellationToken cancellationToken) => _inner.FlushAsync(cancellationToken);

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

    public override void SetLength(long value) => throw new NotSupportedException();
}
