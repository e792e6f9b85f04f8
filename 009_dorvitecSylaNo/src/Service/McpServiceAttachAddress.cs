namespace dorvitec.SylaNo.Service;

/// <summary>Where the service relays sessions to.</summary>
internal sealed class McpServiceAttachAddress
{
    public string? Kind { get; set; }

    public string? Channel { get; set; }
}
