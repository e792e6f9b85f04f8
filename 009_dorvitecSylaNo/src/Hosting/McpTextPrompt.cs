namespace dorvitec.SylaNo.Hosting;

/// <summary>Asks for one line of text.</summary>
public sealed class McpTextPrompt
{
    public required string Message { get; init; }

    /// <summary>Name of the field in the request; "value" when blank.</summary>
    public string? FieldName { get; init; }

    public string? FieldTitle { get; init; }

    public string? FieldDescription { get; init; }

    public int? MinLength { get; init; }

    public int? MaxLength { get; init; }

    /// <summary>How long the question stands before it is withdrawn.</summary>
    public TimeSpan Deadline { get; init; } = TimeSpan.FromMinutes(2);
}
