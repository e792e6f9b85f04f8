using System.Text.Json;

namespace dorvitec.SylaNo.Tools;

/// <summary>
/// One tool as the host publishes it: name, title, description and input schema, plus what the
/// host needs to run and audit it.
/// </summary>
public sealed class McpToolDefinition
{
    public required string Name { get; init; }

    public string? Title { get; init; }

    public string? Description { get; init; }

    /// <summary>The JSON schema of the arguments; an object schema.</summary>
    public required JsonElement InputSchema { get; init; }

    /// <summary>Whether the tool changes something; published as the tool's read-only hint.</summary>
    public bool IsMutating { get; init; }

    /// <summary>Arguments whose values are masked in the audit line. Null and empty name none.</summary>
    public IReadOnlyCollection<string>? SecretArgumentNames { get; init; }

    /// <summary>Written into the audit line next to the tool name.</summary>
    public string? AuditTag { get; init; }

    public required Func<McpToolCallContext, CancellationToken, Task<McpToolResult>> Handler { get; init; }
}
