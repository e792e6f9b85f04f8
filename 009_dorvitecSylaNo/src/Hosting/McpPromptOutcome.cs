namespace dorvitec.SylaNo.Hosting;

/// <summary>How a question to the user ended.</summary>
public enum McpPromptOutcome
{
    /// <summary>The user answered; the value is in <see cref="McpPromptResult.Value"/>.</summary>
    Answered,

    /// <summary>The user rejected or cancelled the question.</summary>
    Declined,

    /// <summary>Nobody could be asked, or nobody answered in time.</summary>
    Unavailable,
}
