namespace ApplicationLogic.Tree;

/// <summary>
/// Defines how a tree node is highlighted.
/// </summary>
public enum NodeHighlightKind
{
    /// <summary>
    /// Underlying values follow declaration order, starting at zero with Approval.
    /// </summary>
    Approval,
    Running,
    Focus
}
