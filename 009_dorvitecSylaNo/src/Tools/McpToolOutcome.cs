namespace dorvitec.SylaNo.Tools;

/// <summary>How a tool call ended.</summary>
public enum McpToolOutcome
{
    Ok,

    /// <summary>The call was not served: not allowed, not released, not admitted and the like.</summary>
    Refused,

    /// <summary>The call itself was invalid or could not be answered.</summary>
    Error,
}
