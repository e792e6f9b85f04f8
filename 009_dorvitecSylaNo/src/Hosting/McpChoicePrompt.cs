namespace dorvitec.SylaNo.Hosting;

/// <summary>Asks the user to pick one of a fixed set of options.</summary>
public sealed class McpChoicePrompt
{
    public required string Message { get; init; }

    public required IReadOnlyList<McpChoiceOption> Options { get; init; }

    /// <summary>Name of the field in the request; "choice" when blank.</summary>
    public string? FieldName { get; init; }

    public string? FieldTitle { get; init; }

    public string? FieldDescription { get; init; }

    /// <summary>The option value the dialog starts on, if any.</summary>
    public string? DefaultValue { get; init; }

    /// <summary>
    /// The answer taken when the client accepts without picking a value; null leaves the field
    /// required.
    /// </summary>
    public string? AcceptedWithoutValue { get; init; }

    /// <summary>How long the question stands before it is withdrawn.</summary>
    public TimeSpan Deadline { get; init; } = TimeSpan.FromMinutes(2);
}
