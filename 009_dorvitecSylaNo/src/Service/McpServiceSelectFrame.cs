namespace dorvitec.SylaNo.Service;

/// <summary>This instance was chosen by its user for a waiting client.</summary>
internal sealed class McpServiceSelectFrame
{
    public string Op { get; set; } = "select";

    public string RequestId { get; set; } = string.Empty;
}
