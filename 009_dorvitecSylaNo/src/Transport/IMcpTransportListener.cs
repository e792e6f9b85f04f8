namespace dorvitec.SylaNo.Transport;

/// <summary>
/// Where the host takes its connections from. <see cref="Start"/> binds, so a busy address fails
/// there; <see cref="AcceptAsync"/> hands out one session per connection and null once the
/// listener has ended. Disposing the listener ends it.
/// </summary>
public interface IMcpTransportListener : IAsyncDisposable
{
    /// <summary>The address clients connect to.</summary>
    string Endpoint { get; }

    void Start();

    Task<IMcpTransportSession?> AcceptAsync(CancellationToken ct);
}
