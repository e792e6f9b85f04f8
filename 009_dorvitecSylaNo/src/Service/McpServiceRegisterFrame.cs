namespace dorvitec.SylaNo.Service;

/// <summary>Registers this instance as a named server.</summary>
internal sealed class McpServiceRegisterFrame
{
    public string Op { get; set; } = "register";

    public string Server { get; set; } = string.Empty;

    public string? InstanceId { get; set; }

    public string? Display { get; set; }

    public string? Title { get; set; }

    public bool Coupled { get; set; }

    public McpServiceAttachAddress? Attach { get; set; }

    public McpServiceLimits? Limits { get; set; }

    public string? Token { get; set; }
}
