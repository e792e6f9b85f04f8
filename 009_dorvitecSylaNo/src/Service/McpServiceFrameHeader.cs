namespace dorvitec.SylaNo.Service;

/// <summary>The part every frame shares: its op. Answers have none.</summary>
internal sealed class McpServiceFrameHeader
{
    public string? Op { get; set; }
}
