namespace ApplicationLogic.Apps;

/// <summary>
/// Categorization reason for why a tree node is omitted from an app source bundle.
/// </summary>
public enum AppSourceBundleSkipReason
{
    /// <summary>
    /// No skip reason assigned.
    /// </summary>
    None,

    /// <summary>
    /// Skipped because the node's global id is missing.
    /// </summary>
    MissingGlobalId,

    /// <summary>
    /// Skipped because the node has no scripts that should be exported.
    /// </summary>
    NoScripts,

    /// <summary>
    /// Skipped because the node is unchanged.
    /// </summary>
    Unchanged
}
