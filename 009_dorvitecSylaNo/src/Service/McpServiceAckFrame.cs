namespace dorvitec.SylaNo.Service;

/// <summary>An answer, from either side. Without an op.</summary>
internal sealed class McpServiceAckFrame
{
    public bool Ok { get; set; }

    public string? Code { get; set; }

    public string? Message { get; set; }

    /// <summary>The id the service grants in its answer to a registration.</summary>
    public string? InstanceId { get; set; }

    /// <summary>The selection an answer belongs to.</summary>
    public string? RequestId { get; set; }
}
