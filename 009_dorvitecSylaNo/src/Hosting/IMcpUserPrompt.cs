namespace dorvitec.SylaNo.Hosting;

/// <summary>
/// Puts a question to the user behind one MCP session, through the client. A result that is not
/// <see cref="McpPromptOutcome.Answered"/> leaves the caller to its own fallback.
/// </summary>
public interface IMcpUserPrompt
{
    Task<McpPromptResult> AskForTextAsync(string sessionId, McpTextPrompt prompt, CancellationToken ct);

    Task<McpPromptResult> AskForChoiceAsync(string sessionId, McpChoicePrompt prompt, CancellationToken ct);

    Task<McpPromptResult> AskForConfirmationAsync(string sessionId, McpConfirmationPrompt prompt, CancellationToken ct);
}
