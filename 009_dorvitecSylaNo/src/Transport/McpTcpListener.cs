using System.Net;
using System.Net.Sockets;

namespace dorvitec.SylaNo.Transport;

/// <summary>
/// Takes MCP clients over TCP on the loopback address 127.0.0.1 only. Port 0 picks a free port
/// when the listener is made, so <see cref="Endpoint"/> names the real address before and after
/// <see cref="Start"/> and can be published.
/// </summary>
public sealed class McpTcpListener : IMcpTransportListener
{
    private readonly CancellationTokenSource _ended = new();
    private readonly object _sync = new();
    private TcpListener? _listener;

    public McpTcpListener(int port = 0)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(port);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(port, IPEndPoint.MaxPort);
        Port = port == 0 ? PickFreePort() : port;
    }

    public int Port { get; }

    public string Endpoint => $"{IPAddress.Loopback}:{Port}";

    /// <summary>Binds and listens; throws a <see cref="SocketException"/> when the port is taken.</summary>
    public void Start()
    {
        ObjectDisposedException.ThrowIf(_ended.IsCancellationRequested, this);

        lock (_sync)
        {
            if (_listener is not null)
            {
                return;
            }

            var listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            _listener = listener;
        }
    }

    /// <summary>
    /// Waits for the next client. Null once the listener is disposed. A failed accept of one
    /// connection is reported as an <see cref="IOException"/>, so the host listens on.
    /// </summary>
    public async Task<IMcpTransportSession?> AcceptAsync(CancellationToken ct)
    {
        TcpListener listener;
        lock (_sync)
        {
            listener = _listener ?? throw new InvalidOperationException("The listener is not started.");
        }

        using CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(ct, _ended.Token);
        Socket socket;
        try
        {
            socket = await listener.AcceptSocketAsync(linked.Token).ConfigureAwait(false);
        }
        catch (Exception) when (_ended.IsCancellationRequested && !ct.IsCancellationRequested)
        {
            return null;
        }
        catch (SocketException exception)
        {
            throw new IOException($"A connection on {Endpoint} could not be accepted: {exception.Message}", exception);
        }

        socket.NoDelay = true;

        int? processId = null;
        string? processName = null;
        if (OperatingSystem.IsLinux() && socket.RemoteEndPoint is IPEndPoint remote)
        {
            processId = LinuxSocketOwner.FindProcessId(remote.Port, Port);
            processName = LinuxSocketOwner.ProcessName(processId);
        }

        return new McpTcpTransportSession(new NetworkStream(socket, ownsSocket: true), processId, processName);
    }

    /// <summary>Stops listening; a waiting <see cref="AcceptAsync"/> returns null.</summary>
    public ValueTask DisposeAsync()
    {
        lock (_sync)
        {
            if (!_ended.IsCancellationRequested)
            {
                _ended.Cancel();
            }

            _listener?.Stop();
            _listener = null;
        }

        return ValueTask.CompletedTask;
    }

    private static int PickFreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        try
        {
            return ((IPEndPoint)probe.LocalEndpoint).Port;
        }
        finally
        {
            probe.Stop();
        }
    }
}
