namespace dorvitec.SylaNo.Hosting;

/// <summary>The answer to a question put through <see cref="IMcpUserPrompt"/>.</summary>
public sealed class McpPromptResult
{
    private McpPromptResult(McpPromptOutcome outcome, string? value)
    {
        Outcome = outcome;
        Value = value;
    }

    public McpPromptOutcome Outcome { get; }

    /// <summary>The answer; null unless <see cref="Outcome"/> is Answered.</summary>
    public string? Value { get; }

    public static McpPromptResult Answered(string value) => new(McpPromptOutcome.Answered, value);

    public static McpPromptResult Declined() => new(McpPromptOutcome.Declined, null);

    public static McpPromptResult Unavailable() => new(McpPromptOutcome.Unavailable, null);
}
