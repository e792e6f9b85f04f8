namespace ApplicationLogic.Tree;

/// <summary>
/// Defines where a tree node is placed relative to the target node when moved.
/// </summary>
public enum NodeMovePosition
{
    /// <summary>
    /// Inside nests the node under the target; Before and After place it alongside.
    /// </summary>
    Inside,
    Before,
    After
}
