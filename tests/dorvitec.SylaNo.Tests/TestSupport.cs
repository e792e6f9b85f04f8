/*
 * Helpers shared by the host tests. ListLog keeps every log line in a thread-safe queue for later
 * assertions. ToolList builds tool definitions that all share one input schema, and returns itself
 * so calls can be chained. RunningHost starts an McpServerHost on a free loopback TCP port in its
 * constructor, opens raw sockets or MCP SDK clients to it, and stops the host before the listener
 * on dispose.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using dorvitec.SylaNo.Hosting;
using dorvitec.SylaNo.Logging;
using dorvitec.SylaNo.Service;
using dorvitec.SylaNo.Tools;
using dorvitec.SylaNo.Transport;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;

namespace dorvitec.SylaNo.Tests;

/// <summary>Keeps every line the host writes, for the assertions.</summary>
internal sealed class ListLog : IMcpLog
{
    /// <summary>
    /// A concurrent queue, because the host may write from session tasks while the test reads the
    /// lines.
    /// </summary>
    public ConcurrentQueue<string> Lines { get; } = new();

    public void Info(string message) => Lines.Enqueue("INFO " + message);

    /// <summary>
    /// Warn adds the exception's type name and message, whereas Error adds only the message.
    /// </summary>
    public void Warn(string message, Exception? ex = null) => Lines.Enqueue("WARN " + message + (ex is null ? "" : " | " + ex.GetType().Name + ": " + ex.Message));

    public void Error(string message, Exception? ex = null) => Lines.Enqueue("ERROR " + message + (ex is null ? "" : " | " + ex.Message));

    public void Audit(string message) => Lines.Enqueue("AUDIT " + message);
}

internal sealed class ToolList : IMcpToolProvider
{
    private readonly List<McpToolDefinition> _tools = [];

    /// <summary>
    /// Every tool gets the same object schema with a single string property "text" and the audit
    /// tag "Test"; secrets names the arguments listed as secret.
    /// </summary>
    public ToolList Add(string name, Func<McpToolCallContext, CancellationToken, Task<McpToolResult>> handler, params string[] secrets)
    {
        _tools.Add(new McpToolDefinition
        {
            Name = name,
            Title = name,
            Description = "test tool " + name,
            InputSchema = JsonDocument.Parse("""{"type":"object","properties":{"text":{"type":"string"}}}""").RootElement,
            SecretArgumentNames = secrets,
            AuditTag = "Test",
            Handler = handler,
        });
        return this;
    }

    public IEnumerable<McpToolDefinition> GetTools() => _tools;
}

/// <summary>A host on a free loopback port, stopped and unbound on dispose.</summary>
internal sealed class RunningHost : IAsyncDisposable
{
    /// <summary>
    /// Fifteen seconds, used for connecting and for client creation.
    /// </summary>
    public static readonly TimeSpan Bound = TimeSpan.FromSeconds(15);

    private readonly McpTcpListener _listener = new(0);

    /// <summary>
    /// Without explicit limits, the host runs with Strict and keep-alive pings turned off. The host
    /// is started before the constructor returns.
    /// </summary>
    public RunningHost(IMcpToolProvider tools, McpLimits? limits = null, Action<string>? sessionClosed = null, IMcpServiceAttachSource? attachSource = null)
    {
        Host = new McpServerHost(new McpServerHostOptions
        {
            Listener = _listener,
            ToolProvider = tools,
            ServerName = "SylaNoTest",
            Limits = limits ?? McpLimits.Strict with { KeepAlivePingInterval = TimeSpan.Zero },
            Log = Log,
            SessionClosed = sessionClosed,
            AttachSource = attachSource,
        });
        Host.Start();
    }

    /// <summary>
    /// Property initializers run before the constructor body, so the host created there already
    /// receives this log.
    /// </summary>
    public ListLog Log { get; } = new();

    public McpServerHost Host { get; }

    public int Port => _listener.Port;

    public async Task<TcpClient> ConnectRawAsync()
    {
        var tcp = new TcpClient();
        await tcp.ConnectAsync(IPAddress.Loopback, Port).WaitAsync(Bound);
        return tcp;
    }

    /// <summary>
    /// firstLine is written raw before the MCP handshake, so the host sees that line ahead of the
    /// client's initialize message. The client reads from and writes to the same NetworkStream, and
    /// its creation is cancelled after Bound.
    /// </summary>
    public async Task<McpClient> ConnectAsync(McpClientHandlers? handlers = null, string? firstLine = null)
    {
        TcpClient tcp = await ConnectRawAsync();
        NetworkStream stream = tcp.GetStream();
        if (firstLine is not null)
        {
            await stream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(firstLine + "\n"));
        }

        using var cts = new CancellationTokenSource(Bound);
        return await McpClient.CreateAsync(
            new StreamClientTransport(stream, stream),
            new McpClientOptions { Handlers = handlers ?? new McpClientHandlers() },
            cancellationToken: cts.Token);
    }

    /// <summary>
    /// Takes the first content block as text; a result whose first block is of another kind makes
    /// the cast throw.
    /// </summary>
    public static string TextOf(CallToolResult result) => ((TextContentBlock)result.Content[0]).Text;

    /// <summary>
    /// The host is disposed first, then the listener, which releases the port.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await Host.DisposeAsync();
        await _listener.DisposeAsync();
    }
}
