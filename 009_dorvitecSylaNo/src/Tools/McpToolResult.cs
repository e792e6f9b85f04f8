namespace dorvitec.SylaNo.Tools;

/// <summary>
/// The text a tool call answers with. Refusals and errors reach the client as error results that
/// carry their code in the text.
/// </summary>
public sealed class McpToolResult
{
    private McpToolResult(McpToolOutcome outcome, string text, string? code)
    {
        Outcome = outcome;
        Text = text ?? string.Empty;
        Code = code;
    }

    public McpToolOutcome Outcome { get; }

    public string Text { get; }

    /// <summary>The refusal or error code; null for a result that is ok.</summary>
    public string? Code { get; }

    public bool IsError => Outcome != McpToolOutcome.Ok;

    public static McpToolResult Ok(string text) => new(McpToolOutcome.Ok, text, null);

    public static McpToolResult Refused(string text, string code) => new(McpToolOutcome.Refused, text, code);

    public static McpToolResult Error(string text, string code) => new(McpToolOutcome.Error, text, code);
}
