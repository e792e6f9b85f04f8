namespace dorvitec.SylaNo.Transport;

/// <summary>
/// One accepted connection. The host reads the protocol from <see cref="Stream"/> and writes
/// its replies to it; disposing ends the connection.
/// </summary>
public interface IMcpTransportSession : IAsyncDisposable
{
    /// <summary>Unique id of the session within the host.</summary>
    string SessionId { get; }

    Stream Stream { get; }

    /// <summary>Process id of the client, or null where the system does not tell it.</summary>
    int? ClientProcessId { get; }

    /// <summary>Process name of the client, or null where the system does not tell it.</summary>
    string? ClientProcessName { get; }
}
