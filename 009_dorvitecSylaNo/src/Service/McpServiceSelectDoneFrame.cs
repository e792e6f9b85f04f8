namespace dorvitec.SylaNo.Service;

/// <summary>The service no longer needs an answer to a selection.</summary>
internal sealed class McpServiceSelectDoneFrame
{
    public string? Op { get; set; }

    public string RequestId { get; set; } = string.Empty;
}
