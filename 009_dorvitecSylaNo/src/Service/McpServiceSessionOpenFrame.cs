namespace dorvitec.SylaNo.Service;

/// <summary>The service announces a session it is about to relay.</summary>
internal sealed class McpServiceSessionOpenFrame
{
    public string? Op { get; set; }

    public string SessionId { get; set; } = string.Empty;

    public string? Token { get; set; }

    public McpServiceOrigin? Origin { get; set; }
}
