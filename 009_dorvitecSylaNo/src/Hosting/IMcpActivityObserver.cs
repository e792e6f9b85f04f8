using dorvitec.SylaNo.Tools;

namespace dorvitec.SylaNo.Hosting;

/// <summary>
/// Watches the tool calls of all sessions, for a status line. Called on the session's thread
/// once a call has ended; it must not block.
/// </summary>
public interface IMcpActivityObserver
{
    void ToolCallEnded(string sessionId, string toolName, string? toolTitle, McpToolOutcome outcome, TimeSpan elapsed);
}
