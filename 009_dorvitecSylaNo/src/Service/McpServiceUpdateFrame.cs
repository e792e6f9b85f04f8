namespace dorvitec.SylaNo.Service;

/// <summary>A new title or coupling state of a registered instance.</summary>
internal sealed class McpServiceUpdateFrame
{
    public string Op { get; set; } = "update";

    public string? Title { get; set; }

    public bool Coupled { get; set; }
}
