/*
 * One accepted TCP connection: it holds the stream and the client process facts found at accept,
 * and disposing it disposes the stream.
 */
namespace dorvitec.SylaNo.Transport;

/// <summary>One TCP connection accepted by <see cref="McpTcpListener"/>.</summary>
internal sealed class McpTcpTransportSession : IMcpTransportSession
{
    public McpTcpTransportSession(Stream stream, int? clientProcessId, string? clientProcessName)
    {
        Stream = stream;
        ClientProcessId = clientProcessId;
        ClientProcessName = clientProcessName;
    }

    /// <summary>
    /// A new GUID as 32 digits without hyphens, made per session.
    /// </summary>
    public string SessionId { get; } = Guid.NewGuid().ToString("N");

    public Stream Stream { get; }

    public int? ClientProcessId { get; }

    public string? ClientProcessName { get; }

    public ValueTask DisposeAsync() => Stream.DisposeAsync();
}
