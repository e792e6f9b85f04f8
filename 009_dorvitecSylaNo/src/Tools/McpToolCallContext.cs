using System.Text.Json;

namespace dorvitec.SylaNo.Tools;

/// <summary>
/// What a tool handler gets to know about one call.
/// </summary>
public sealed class McpToolCallContext
{
    public required string SessionId { get; init; }

    /// <summary>Short id of this call, written into every log and audit line about it.</summary>
    public required string CorrelationId { get; init; }

    /// <summary>The call's arguments; empty when the client sent none.</summary>
    public required IReadOnlyDictionary<string, JsonElement> Arguments { get; init; }

    /// <summary>
    /// Stops the call timeout until the returned handle is disposed, for the time a person takes
    /// to answer a question. Pauses can nest.
    /// </summary>
    public Func<IDisposable>? PauseTimeout { get; init; }

    /// <summary>
    /// Gives the execution slot back before the handler ends, so other calls are served while
    /// this one only waits. Calling it twice does nothing more.
    /// </summary>
    public Action? ReleaseCallSlot { get; init; }
}
