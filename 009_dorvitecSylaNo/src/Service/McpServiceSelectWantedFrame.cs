namespace dorvitec.SylaNo.Service;

/// <summary>The service asks which instance should serve a waiting client.</summary>
internal sealed class McpServiceSelectWantedFrame
{
    public string? Op { get; set; }

    public string RequestId { get; set; } = string.Empty;

    public McpServiceOrigin? Origin { get; set; }

    public int ExpiresInSeconds { get; set; }
}
