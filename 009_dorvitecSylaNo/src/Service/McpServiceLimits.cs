namespace dorvitec.SylaNo.Service;

/// <summary>The limits the instance reports with its registration.</summary>
internal sealed class McpServiceLimits
{
    public int MaxSessions { get; set; }
}
