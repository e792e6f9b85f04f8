namespace dorvitec.SylaNo.Service;

/// <summary>
/// What the service reports about the client behind a relayed session.
/// </summary>
public sealed class McpServiceOrigin
{
    /// <summary>The service's entry the client came in on, for example "pipe" or "http".</summary>
    public string? Entry { get; set; }

    /// <summary>The client's name as the service knows it.</summary>
    public string? Client { get; set; }

    public override string ToString() =>
        $"entry '{Entry ?? "unknown"}', client '{Client ?? "unknown"}'";
}
