using dorvitec.SylaNo.Logging;
using dorvitec.SylaNo.Service;
using dorvitec.SylaNo.Tools;
using dorvitec.SylaNo.Transport;

namespace dorvitec.SylaNo.Hosting;

/// <summary>
/// Everything one <see cref="McpServerHost"/> runs with. Checked once, by the host's constructor.
/// </summary>
public sealed class McpServerHostOptions
{
    /// <summary>Where the connections come from. The host starts it; its owner disposes it.</summary>
    public required IMcpTransportListener Listener { get; init; }

    /// <summary>Supplies the tools; asked once per session.</summary>
    public required IMcpToolProvider ToolProvider { get; init; }

    /// <summary>Name the server gives itself at initialize and in its messages.</summary>
    public required string ServerName { get; init; }

    public string ServerVersion { get; init; } = "1.0.0";

    public McpLimits Limits { get; init; } = McpLimits.Strict;

    public IMcpLog Log { get; init; } = NullMcpLog.Instance;

    /// <summary>
    /// Sessions the service announces. Without it no attach frame is accepted and every
    /// connection is a direct client.
    /// </summary>
    public IMcpServiceAttachSource? AttachSource { get; init; }

    /// <summary>Builds the instructions of each new session; null sends none.</summary>
    public Func<string?>? Instructions { get; init; }

    /// <summary>Told about the end and the outcome of every tool call.</summary>
    public IMcpActivityObserver? ActivityObserver { get; init; }

    /// <summary>Raised when a session opens or closes, on the session's thread.</summary>
    public Action? SessionsChanged { get; init; }

    /// <summary>Raised with the id of a session that has closed.</summary>
    public Action<string>? SessionClosed { get; init; }

    /// <summary>Raised when the listener failed and the host accepts nothing more.</summary>
    public Action<Exception?>? ListenerStopped { get; init; }

    public void Validate()
    {
        if (Listener is null)
        {
            throw new ArgumentException("Listener must be set.", nameof(Listener));
        }

        if (ToolProvider is null)
        {
            throw new ArgumentException("ToolProvider must be set.", nameof(ToolProvider));
        }

        if (string.IsNullOrWhiteSpace(ServerName))
        {
            throw new ArgumentException("ServerName must not be empty.", nameof(ServerName));
        }

        if (string.IsNullOrWhiteSpace(ServerVersion))
        {
            throw new ArgumentException("ServerVersion must not be empty.", nameof(ServerVersion));
        }

        if (Limits is null)
        {
            throw new ArgumentException("Limits must be set.", nameof(Limits));
        }

        if (Log is null)
        {
            throw new ArgumentException("Log must be set.", nameof(Log));
        }

        Limits.Validate();
    }
}
