namespace dorvitec.SylaNo.Tools;

/// <summary>
/// Supplies the tools a session publishes. The host asks once per session, when it opens.
/// </summary>
public interface IMcpToolProvider
{
    IEnumerable<McpToolDefinition> GetTools();
}
