using dorvitec.SylaNo.Logging;
using NLog;

namespace TelraDor.Host;

/// <summary>The MCP host's log over NLog: lines under "MCP", audit lines under "MCP.Audit".</summary>
public sealed class NLogMcpLog : IMcpLog
{
    private static readonly Logger Log = LogManager.GetLogger("MCP");
    private static readonly Logger AuditLog = LogManager.GetLogger("MCP.Audit");

    public void Info(string message) => Log.Info(message);

    public void Warn(string message, Exception? ex = null) => Log.Warn(ex, message);

    public void Error(string message, Exception? ex = null) => Log.Error(ex, message);

    public void Audit(string message) => AuditLog.Info(message);
}
