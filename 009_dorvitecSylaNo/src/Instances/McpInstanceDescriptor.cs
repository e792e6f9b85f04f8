namespace dorvitec.SylaNo.Instances;

using System;

/// <summary>
/// One entry in the instance registry.
/// </summary>
public sealed class McpInstanceDescriptor {
    /// <summary>
    /// All members are settable and optional. Unset strings stay null, ProcessId stays 0, and
    /// StartedUtc stays DateTime.MinValue.
    /// </summary>
    public string? Endpoint { get; set; }

    public string? PipeName { get; set; }

    public int ProcessId { get; set; }

    public string? ProcessName { get; set; }

    public string? MachineName { get; set; }

    /// <summary>Name of the application the instance runs in.</summary>
    public string? AppName { get; set; }

    public string? AppVersion { get; set; }

    /// <summary>Current display title of the instance.</summary>
    public string? Title { get; set; }

    public DateTime StartedUtc { get; set; }

    public McpInstanceDescriptor() { }
}
