using ApplicationLogic.Tree;

namespace TelraDor;

/// <summary>A request to copy or move a tree node to <paramref name="Position"/> relative
/// to <paramref name="Destination"/>.</summary>
/// <param name="Node">The node being copied or moved.</param>
/// <param name="Destination">The tree item the node is moved relative to.</param>
/// <param name="Position">Where the node goes relative to <paramref name="Destination"/>.</param>
/// <param name="IncludeSubtree">Whether a copy brings the node's whole subtree along.</param>
public sealed record OaxCopyNodeRequest(BaseNodeHandler Node, BaseNodeHandler Destination,
   NodeMovePosition Position, bool IncludeSubtree);

/// <summary>A request to bring a tree item into view and select it.</summary>
/// <param name="Node">The node to show.</param>
/// <param name="IncludeSubtree">Whether to expand the node's whole subtree as well.</param>
public sealed record OaxShowNodeRequest(BaseNodeHandler Node, bool IncludeSubtree);

/// <summary>What showing a node accomplished.</summary>
/// <param name="BroughtIntoView">Whether the tree scrolled the node into the viewport.</param>
/// <param name="Selected">Whether the node is now the selected item.</param>
/// <param name="SubtreeExpanded">Whether the whole subtree was expanded.</param>
public sealed record OaxShowNodeOutcome(bool BroughtIntoView, bool Selected,
   bool SubtreeExpanded);
