namespace dorvitec.SylaNo.Hosting;

/// <summary>One option of a <see cref="McpChoicePrompt"/>; its value is what the client shows and answers.</summary>
public sealed record McpChoiceOption(string Value);
