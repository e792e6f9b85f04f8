namespace dorvitec.SylaNo.Service;

/// <summary>First line of a relayed connection: the session it claims and the instance token.</summary>
internal sealed class McpServiceAttachFrame
{
    public string? Op { get; set; }

    public string SessionId { get; set; } = string.Empty;

    public string Token { get; set; } = string.Empty;
}
