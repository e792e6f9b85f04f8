namespace dorvitec.SylaNo.Hosting;

/// <summary>Asks the user to confirm; accepting answers with <see cref="McpServerHost.ConfirmedValue"/>.</summary>
public sealed class McpConfirmationPrompt
{
    public required string Message { get; init; }

    /// <summary>How long the question stands before it is withdrawn.</summary>
    public TimeSpan Deadline { get; init; } = TimeSpan.FromMinutes(2);
}
