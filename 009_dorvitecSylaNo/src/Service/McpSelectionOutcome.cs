namespace dorvitec.SylaNo.Service;

/// <summary>How an activation of this instance for a waiting client ended.</summary>
public enum McpSelectionOutcome
{
    /// <summary>The service took this instance for the waiting client.</summary>
    Activated,

    /// <summary>Another instance was quicker, or the selection had expired.</summary>
    TooLate,

    /// <summary>Not registered, no answer, or refused for another reason.</summary>
    Failed,
}
