/*
 * Holds one tool's metadata (name, title, description, JSON input schema and behaviour flags)
 * together with the asynchronous handler that runs it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json;

namespace TelraDor;

public sealed class OaxToolDefinition
{
    public required string Name { get; init; }

    public required string Title { get; init; }

    public required string Description { get; init; }

    public required JsonElement InputSchema { get; init; }

    public bool IsMutating { get; init; }

    public bool ExemptFromFirstCallBriefing { get; init; }

    public IReadOnlyCollection<string>? SecretArgumentNames { get; init; }
    public bool RequiresPairing { get; init; }
    public bool MasksOwnText { get; init; }
    public bool AnswersWhileBusy { get; init; }

    /// <summary>
    /// Receives the call's arguments and a cancellation token, and its task yields the result as an
    /// untyped object.
    /// </summary>
    public required Func<OaxToolArguments, System.Threading.CancellationToken, System.Threading.Tasks.Task<object>> Handler { get; init; }
}
